using UnityEngine;
using PriveLio;

/// <summary>
/// A page of StoreScene's pager of promoted packs: the pack's preview (its "<pack>_p0" bundle)
/// and display name. Tapping it sends "OnClickPackage"(package) to the store scene.
/// </summary>
public class RecommendPackHandler : MonoBehaviour
{
	public Preview preview;
	public TextMesh packageName;
	public Loading loading;
	public GameObject wifi;

	public Data.Package data;

	public void SetData(Data.Package _data)
	{
		data = _data;

		// A download still under way for the page's previous pack must not land on this one.
		preview.StopAllCoroutines();
		loading.Show();
		wifi.SetActive(false);
		preview.SetTextureByResource("widgetBG");
		preview.SetTextureByAssetBundle(data.name + "_p0", "p0", delegate(bool isDownloadBundle) {
			loading.Hide();
			if (!isDownloadBundle) {
				wifi.SetActive(true);
			}
		});

		packageName.text = data.display;
	}

	private void OnClickSelf(tk2dUIItem item)
	{
		Scene.FindSceneRoot(gameObject).SendMessage("OnClickPackage", data);
	}
}
