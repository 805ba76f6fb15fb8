/*
 * Shop entry screen that loads products from the backend and shows the bundle offer and starting
 * prices. Its request action fetches products, and the response reaches SetRemoteData. There it
 * goes to ShopManager, in-app purchasing is set up with OnIAPInitialized as the callback, and the
 * bundle thumbnail starts loading. Prices are filled in only after that callback fetches them from
 * IAP. Buttons open the SC or HC product screens, or buy the bundle unless it was already bought.
 */
using System;
using Assets.Scripts.Managers;
using UnityEngine;
using UnityEngine.UI;

public class ShopChooseProducts : SingleScreen {
	public override void SetRemoteData (string jsonResponse) {
		ShopManager.Instance().FetchProducts(jsonResponse);

		ShopManager.Instance().InitializeIAP(OnIAPInitialized);

		var bundle = ShopManager.Instance().GetBundle();
		SetText("BundleHeaderText", "{Special offer}");

		// The image loads under the coroutine name GetBundleRemoteImg, and the texture is assigned
		// when its callback runs.
		TryStartCoroutine("GetBundleRemoteImg", GetRemoteImg(bundle.ThumbnailUrl, (texture) => {
			GetElemByName<RawImage>("BundleRemoteImg").texture = texture;
		}));
	}

	public void OnIAPInitialized () {
		ShopManager.Instance().FetchPricesFromIAP();

		var bundle = ShopManager.Instance().GetBundle();
		SetText("SCPriceStartsAt", i18n.__("{ShopFrom{0}}", ShopManager.Instance().GetCheapestSCProduct().PriceString));
		SetText("HCPriceStartsAt", i18n.__("{ShopFrom{0}}", ShopManager.Instance().GetCheapestHCProduct().PriceString));
		SetText("BundlePrice", bundle.PriceString);
	}

	/// <summary>
	/// The request starts only when the returned action is invoked.
	/// </summary>
	public override Action GetRequestAction(Action<bool, string> onSuccess, Action<bool, string> onFailure) {
		return () => BackendService.Instance().GetProducts(onSuccess, onFailure);
	}

	public void BuyMoreSCClick () {
		ScreenManager.Instance().OpenRemoteScreen("ShopSCProducts");
	}

	public void BuyMoreHCClick () {
		ScreenManager.Instance().OpenRemoteScreen("ShopHCProducts");
	}

	public void BuyBundleClick () {
		// Here the dialog's OK button only closes it, and no purchase is made.
		if (ShopManager.Instance().BundleAlreadyPurchased()) {
			ScreenManager.Instance().GetCurrent()
				.OpenDialog("MessageBox")
				.SetText("MessageBoxHeader", i18n.__("{MessageBoxInfo}"))
				.SetText("MessageBoxBody", i18n.__("{BundleAlreadyPurchased}"))
				.SetText("MessageBoxOK", i18n.__("{MessageBoxOK}"))
				.SetNextAction(() => {
					ScreenManager.Instance().CloseDialog();	
				});
			return;
		}

		ShopManager.Instance().PurchaseProduct(ShopManager.Instance().GetBundle());
	}
}
