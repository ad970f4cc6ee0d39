using UnityEngine;
using PriveLio;

/// <summary>
/// A tile of InProgressScene for one saved, unfinished puzzle (save key "<pack>_<level>_Save"):
/// the picture's preview and how far it is done. Tapping it sends "OnClickLevel"(key) to the
/// scene; its delete button (shown in edit mode) sends "OnClickDeleteLevel"(this).
/// </summary>
public class InProgressWidgetHandler : MonoBehaviour, IHandlerBase, IWidget
{
	public Preview preview;
	public Loading loading;
	public GameObject wifi;
	public GameObject shelf;
	public TextMesh completeRate;
	public GameObject deleteBtn;

	public string key;
	private int index = 0;

	/// <summary>
	/// Shows the save's picture the way LevelWidgetHandler does: from Resources for an internal
	/// pack, otherwise from the level's preview bundle (the daily pack's by the day being played,
	/// the own-photo pack's from the photo already loaded). The delete button starts hidden.
	/// </summary>
	public void SetData(string _key, int _index)
	{
		key = _key;
		index = _index;

		string[] info = SaveInstantData.GetSaveDataInfo(key);
		Data.Root root = DataContainer<Data.Root>.Data;
		Data.Package package = root.packages[System.Convert.ToInt32(info[0])];
		Data.LevelInfo level = package.levelinfos[System.Convert.ToInt32(info[1])];

		wifi.SetActive(false);
		deleteBtn.SetActive(false);
		if (root.IsInternalImagePack(package)) {
			loading.Hide();
			preview.SetTextureByResource(package.name + "/" + level.num + "_preview");
		} else if (package.num == root.packages[root.packages.Length - 1].num) {
			// The own-photo pack: its picture is the photo, if it is still loaded.
			loading.Hide();
			Texture2D photo = ResourceManager.GetTexture("PhotoPath");
			if (photo != null)
				preview.SetTexture(photo);
			else
				preview.SetTextureByResource("Camera");
		} else {
			loading.Show();
			preview.SetTextureByResource("widgetBG");
			int picture = level.num;
			if (package.num == root.packages[root.packages.Length - 2].num)
				picture = level.record.progressImageNum;
			string pName = package.name + "_" + picture + "_preview";
			string bName = picture + "_preview";
			preview.SetTextureByAssetBundle(pName, bName, delegate(bool isDownloadBundle) {
				loading.Hide();
				if (!isDownloadBundle) {
					wifi.SetActive(true);
				}
			});
		}

		completeRate.text = level.record.completeRate + "%";
		DoDataExchange();
	}

	/// <summary>
	/// The tile's place in the list after another was removed.
	/// </summary>
	public void SetIndex(int _index)
	{
		index = _index;
		DoDataExchange();
	}

	public void SetActiveDeleteBtn(bool active)
	{
		deleteBtn.SetActive(active);
	}

	public void DoDataExchange()
	{
		// The first tile of each row of three draws the shelf.
		shelf.SetActive(index % 3 == 0);
	}

	private void OnClickSelf(tk2dUIItem item)
	{
		SingletonMonoBehaviour<SoundManager>.Instance.Play("store", SingletonMonoBehaviour<Director>.Instance.volumeRate, 1.0f, false);
		Scene.FindSceneRoot(gameObject).SendMessage("OnClickLevel", key);
	}

	private void OnClickDelete(tk2dUIItem item)
	{
		SingletonMonoBehaviour<SoundManager>.Instance.Play("btn", SingletonMonoBehaviour<Director>.Instance.volumeRate);
		Scene.FindSceneRoot(gameObject).SendMessage("OnClickDeleteLevel", this);
	}
}
