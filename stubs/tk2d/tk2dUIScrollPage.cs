// Stands in for the game's custom 2D Toolkit pager (tk2dUIScrollPage): a row of pages shown one at a
// time through the pager's page object (its first child), which the receiver fills for each page.
// The receiver is the nearest component, on the pager's object or up through its parents, that
// implements IScrollPage (the scene handler). This pager has no level slots, so IScrollLevel is
// never asked.
using UnityEngine;

public class tk2dUIScrollPage : MonoBehaviour
{
	int _pageCount;
	int _currentPage;

	public int PageCount
	{
		get { return _pageCount; }
		set
		{
			_pageCount = Mathf.Max(0, value);
			if (_currentPage >= _pageCount)
				_currentPage = Mathf.Max(0, _pageCount - 1);
		}
	}

	// The page object handed to the receiver: the pager's first child (null when it has none).
	public GameObject page
	{
		get { return transform.childCount > 0 ? transform.GetChild(0).gameObject : null; }
	}

	// Shows page `index` (clamped to the pages there are) and has the receiver fill it. With no
	// pages nothing is asked. `animate` (a sliding move) makes no difference here.
	public void ChangePage(int index, bool animate)
	{
		if (_pageCount <= 0)
			return;
		_currentPage = Mathf.Clamp(index, 0, _pageCount - 1);

		GameObject pageObject = page;
		IScrollPage receiver = FindReceiver();
		if (pageObject == null || receiver == null)
		{
			Debug.LogError("tk2dUIScrollPage " + name + ": no page object or no IScrollPage receiver");
			return;
		}
		receiver.OnUpdatePage(this, pageObject, _currentPage);
		receiver.OnChangedPage(this, pageObject, _currentPage);
	}

	// A swipe to the next or the previous page.
	public void NextPage()
	{
		if (_currentPage + 1 < _pageCount)
			ChangePage(_currentPage + 1, true);
	}

	public void PrevPage()
	{
		if (_currentPage > 0)
			ChangePage(_currentPage - 1, true);
	}

	Vector3 pressMouse;

	// A swipe: while this pager's tk2dUIItem has isMove set (the game sets it once it knows the
	// drag is sideways), letting go turns the page the way the finger went, left for the next.
	void Update()
	{
		if (Input.GetMouseButtonDown(0))
			pressMouse = Input.mousePosition;
		tk2dUIItem item = GetComponent<tk2dUIItem>();
		if (item == null || !item.isMove || !Input.GetMouseButtonUp(0))
			return;
		item.isMove = false;
		float dx = Input.mousePosition.x - pressMouse.x;
		if (dx < 0)
			NextPage();
		else if (dx > 0)
			PrevPage();
	}

	IScrollPage FindReceiver()
	{
		for (Transform t = transform; t != null; t = t.parent)
		{
			foreach (MonoBehaviour mb in t.gameObject.GetComponents<MonoBehaviour>())
			{
				IScrollPage found = mb as IScrollPage;
				if (found != null)
					return found;
			}
		}
		return null;
	}
}
