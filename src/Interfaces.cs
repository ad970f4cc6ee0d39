using UnityEngine;

// The handler interfaces of the framework: scenes, popups, widgets and the scroll pager's callbacks.

public interface IHandlerBase
{
	// The framework calls it before OnEnterScene / OnEnterPopup.
	void DoDataExchange();
}

public interface IWidget
{
}

public interface IGameScene
{
	void OnEnterScene(object param);
	void OnLeaveScene();
}

public interface IPopupWnd
{
	void OnEnterPopup(object param);
	void OnLeavePopup();
}

public interface IScrollPage
{
	void OnChangedPage(tk2dUIScrollPage scrollPage, GameObject page, int pageIndex);
	void OnUpdatePage(tk2dUIScrollPage scrollPage, GameObject page, int pageIndex);
}

public interface IScrollLevel
{
	void OnUpdateLevel(tk2dUIScrollPage scrollPage, GameObject level, int pageIndex, int levelIndex, out bool enable);
}
