/*
 * Holds the player's coin balance and item counts. It restores them from PlayerPrefs or from
 * PlaytomicCloud and writes them back. Both stores use the same shape: an int balance and a flat
 * list of alternating id and count. Gain, Refund, Use and GainGameMoney change the state, and each
 * change raises a Wallet event. Gains and uses are also logged through DWATTHelper, except those
 * tagged "restore". Until Load or LoadFromPlaytomic runs, every accessor logs an error but still
 * returns the current state.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using PriveLio.Diagnostics;

namespace PriveLio
{
	public class WalletInstance
	{
		UncleBillContext _cntx;
		List<InventoryItem> _items = new List<InventoryItem>();
		int _balance;
		bool _loaded = false;
		
		public WalletInstance (UncleBillContext cntx)
		{
			_cntx = cntx;
			_loaded=false;
			// The item list starts with one entry for each consumable item in the context, so Get
			// finds them even before any load.
			foreach ( var item in _cntx.inventoryItems ){
				if(item.consumable){
					_items.Add ( new InventoryItem( item.id ) );
				}
			}
		}
		
		public bool loaded{
			get{return _loaded;}
		}
		
		public List<InventoryItem> inventory{
			get{
				if(!_loaded)
					UnityEngine.Debug.LogError("Accessing Unloaded Wallet");
				return _items;
			}
		}
		
		public int balance{
			get {
				if(!_loaded)
					UnityEngine.Debug.LogError("Accessing Unloaded Wallet");
				return _balance;
			}
		}
		
		public  string balanceString {
			get{
				if(!_loaded)
					UnityEngine.Debug.LogError("Accessing Unloaded Wallet");
				return string.Format("{0:N0}", balance);
			}
		}

		void loadInternal(int newBalance, ArrayList newInventory)
		{
			// The balance is zeroed first and the stored amount is then added back through
			// Wallet.GainGameMoney with "restore", so a coin event fires but no earn log is
			// written.
			_balance = 0;
			// 이벤트 타지 않는 wallet.balance 수정은 더러운 작업을 해버렸다.
			Wallet.GainGameMoney(newBalance, "restore");
			
			if ( newInventory != null ) {
				// Entries are read in pairs. For example, ["hint", 5, "undo", 2] sets hint to 5
				// and undo to 2. An odd-length list would index past its end.
				for (int i=0; i<newInventory.Count; i+=2)
				{
					string newId = newInventory[i] as string;
					int newCount = System.Convert.ToInt32(newInventory[i+1]);
					InventoryItem item = Get( newId );
					if ( item == null )
					{
						InventoryItem inventoryItem = _cntx.GetInventoryItemByID(newId);
						
						// Ids the context does not know are skipped with a warning. Known ids
						// missing from the wallet are added.
						if (inventoryItem != null)
						{
							item = new InventoryItem(newId);
							_items.Add ( item );
						}
						else
						{
							UnityEngine.Debug.LogWarning ("Wallet.Load ItemID Not Found : " + newId);
							continue;
						}
					}
					item.count = newCount;
					Wallet.FireItemChangedEvent (item, newCount);
				}
			}
			else
				UnityEngine.Debug.LogWarning ("Error loading wallet_inventory");
			
			Wallet.FireLoadingDoneEvent();
		}
		
		public bool Load()
		{
			// _loaded is set before loadInternal, so the accessors it calls do not log unloaded
			// errors.
			_loaded=true;
			
			int newBalance = PlayerPrefs.GetInt("wallet_balance");
			string jsonString = PlayerPrefs.GetString("wallet_inventory");
			// A missing key yields an empty string here, and the result is handed to loadInternal,
			// which warns on a null list.
			ArrayList newInventory = jsonString.arrayListFromJson();
			loadInternal(newBalance, newInventory);
			return _loaded;
		}
		
		public void LoadFromPlaytomic()
		{
			Debugger.Assert(PlaytomicCloud.IsLoaded);
			
			int newBalance = PlaytomicCloud.IntForKey("wallet_balance");
			ArrayList newInventory = PlaytomicCloud.ObjectForKey("wallet_inventory") as ArrayList;
			_loaded=true;
			loadInternal(newBalance, newInventory);
		}
		
		public void SaveToPlaytomic()
		{
			Debugger.Assert(PlaytomicCloud.IsLoaded);
			Debugger.Assert(_loaded);
			
			// Assert alone may not stop execution, so this check makes sure an unloaded wallet is
			// never written to the cloud.
			if (_loaded==false)
			{
				UnityEngine.Debug.LogError("Can't Save non initialized Wallet");
				return;
			}
				
			ArrayList newInventory = new ArrayList();
			foreach ( InventoryItem item in _items )
			{
				newInventory.Add ( item.id );
				newInventory.Add ( item.count );
			}
			PlaytomicCloud.SetInt("wallet_balance", _balance);
			PlaytomicCloud.SetObject("wallet_inventory", newInventory);
		}
		
		public bool Save()
		{
			// Save refuses and returns false before load, so defaults never overwrite stored data.
			if(_loaded==false) {
				UnityEngine.Debug.LogError("Can't Save non initialized Wallet");
				return false;
			}
			
			ArrayList newInventory = new ArrayList();
			foreach ( InventoryItem item in _items ){
				newInventory.Add ( item.id );
				newInventory.Add ( item.count );
			}
			PlayerPrefs.SetInt("wallet_balance", _balance);
			string jsonString = MiniJSON.jsonEncode(newInventory);
			PlayerPrefs.SetString("wallet_inventory", jsonString);
			return true;
		}
		
		public InventoryItem Get(string id)
		{
			if(!_loaded)
				UnityEngine.Debug.LogError("Accessing Unloaded Wallet");
			return _items.Find(delegate(InventoryItem item){
				return item.id == id;
			});
		}
		
		public int GetItemCount(string id)
		{
			if(!_loaded)
				UnityEngine.Debug.LogError("Accessing Unloaded Wallet");
			InventoryItem found = _items.Find(delegate(InventoryItem item){
				return item.id == id;
			});
			
			if ( found == null )
				return 0;
			
			return found.count;
		}
		
		public void GainGameMoney(int earned, string where)
		{
			if(!_loaded)
				UnityEngine.Debug.LogError("Accessing Unloaded Wallet");
			
			_balance += earned;
			Wallet.FireCoinEvent(earned);
			
			// Positive amounts are logged as a buy when tagged "iap" and as an earn otherwise,
			// except "restore". Negative amounts are logged as a use, with the sign flipped.
			if ( earned > 0 )
			{
				if ( where == "iap" ) DWATTHelper.logItemBuy("coin", earned, where);
				else if ( where == "restore" ) { /*skip here*/ }
				else DWATTHelper.logItemEarn("coin", earned, where);
			}
			else if ( earned < 0 )
			{
				DWATTHelper.logItemUse("coin", -earned, where);
			}
		}
		
		public void Gain(ShopItem newItem, string where)
		{
			if(!_loaded)
				UnityEngine.Debug.LogError("Accessing Unloaded Wallet");
			
			UnityEngine.Debug.Log ("wallet.Gain : " + newItem.id);
			InventoryItem found = null;
			foreach(ShopItem.Package reward in newItem.rewards)
			{
				if(reward.IsCoin==false){
					found  = reward.GetItem();
					if(found==null){
						found = new InventoryItem(reward.itemId);
						_items.Add (found);
					}
					
					// An infinite reward overwrites the count. A finite reward adds to it only
					// when the held item is not infinite, so an infinite item stays as it is.
					if(reward.IsInfinite)
						found.count = reward.count;
					else if(!found.IsInfinite)
						found.count += reward.count;
					
					Wallet.FireItemChangedEvent(found, reward.count);
					if ( where == "iap" ) DWATTHelper.logItemBuy(found.id, reward.count, where);
					else if ( where == "restore" ) { /*skip here*/ }
					else DWATTHelper.logItemEarn(found.id, reward.count, where);
				}
				else {
					_balance += reward.count;
					Wallet.FireCoinEvent(reward.count);
					Debugger.Assert(reward.count > 0);
					if ( where == "iap" ) DWATTHelper.logItemBuy("coin", reward.count, where);
					else if ( where == "restore" ) { /*skip here*/ }
					else DWATTHelper.logItemEarn("coin", reward.count, where);
				}
			}
		}
		
		public void Refund(ShopItem newItem)
		{
			if(!_loaded)
				UnityEngine.Debug.LogError("Accessing Unloaded Wallet");
			
			UnityEngine.Debug.Log ("wallet.Refund : " + newItem.id);
			InventoryItem found = null;
			foreach(ShopItem.Package reward in newItem.rewards)
			{
				if(reward.IsCoin==false){
					found  = reward.GetItem();
					// Refunding an item the wallet does not hold is skipped.
					if(found==null) continue;
					
					if (reward.IsInfinite){
						InventoryItem inInventory = _cntx.GetInventoryItemByID(reward.itemId);

						if ( inInventory != null ){
							// For an infinite reward, the count is reset to the context's
							// inventory count for that id, if one exists.
							found.count = inInventory.count;
						}
					}
					else if(!found.IsInfinite)
						found.count = UnityEngine.Mathf.Max(found.count-reward.count, 0);
					
					Wallet.FireItemChangedEvent(found, -reward.count);
				}
				else {
					// The coin balance is clamped at zero. Balance 30 minus a refund of 50 gives
					// 0, but the event still reports -50.
					_balance = UnityEngine.Mathf.Max( _balance - reward.count, 0 );
					Wallet.FireCoinEvent(-reward.count);
				}
			}
		}
		
		public void Gain(string inventoryItemId, int count, string where)
		{
			if(!_loaded)
				UnityEngine.Debug.LogError("Accessing Unloaded Wallet");
			
			UnityEngine.Debug.Log ("wallet.Gain : " + inventoryItemId + "  count:" + count);
			InventoryItem found = Get ( inventoryItemId );
			// Unknown ids are added with a fresh entry before the count is applied.
			if(found==null){
				found = new InventoryItem( inventoryItemId );
				_items.Add (found);
			}
			
			if(!found.IsInfinite)
				found.count += count;
			
			Wallet.FireItemChangedEvent (found, count);
			if ( where == "iap" ) DWATTHelper.logItemBuy(found.id, count, where);
			else if ( where == "restore" ) { /*skip here*/ }
			else DWATTHelper.logItemEarn(found.id, count, where);
			
		}
		
		///return false, if currency not enouh
		public  bool Use(string id, int count, string where)
		{
			if(!_loaded)
				UnityEngine.Debug.LogError("Accessing Unloaded Wallet");
			InventoryItem found = Get ( id );
			if(found==null) {
				UnityEngine.Debug.LogError("Wallet Error : Use of non-existing item ["+id+"]");
				return false;
			}
			
			// A zero count returns false even for infinite items, because this check runs before
			// the infinite check.
			if(found.count == 0)
				return false;
			
			if(found.IsInfinite)
				return true;
			
			// The result is clamped at zero and the call still succeeds. Count 3 minus 5 gives 0,
			// returns true, and the event reports -5.
			found.count -= count;
			found.count = UnityEngine.Mathf.Max (0, found.count);
			Wallet.FireItemChangedEvent (found, -count);
			DWATTHelper.logItemUse(found.id, count, where);
			return true;
		}
		
		public bool hasNonConsumable {
			get {
				foreach(InventoryItem item in _items ){
					// Only non-consumable items with a positive count make this true.
					if(item.consumable==false && item.count>0)
						return true;
				}
				return false;
			}
		}
	}
}
