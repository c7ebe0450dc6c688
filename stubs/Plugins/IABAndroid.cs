// Stand-in for the Android in-app billing plug-in: billing is supported and every purchase comes back unpaid, unless a test asks otherwise.
using System;
using UnityEngine;

public static class IABAndroidManager
{
	public static event Action billingSupportedEvent;
	public static event Action<string> purchaseSucceededEvent;
	public static event Action<string> purchaseFailedEvent;
	public static event Action<string> purchaseCancelledEvent;
	public static event Action<string> purchaseRefundedEvent;

	internal static void RaiseSupported() { if (billingSupportedEvent != null) billingSupportedEvent(); }
	internal static void RaiseSucceeded(string productId) { if (purchaseSucceededEvent != null) purchaseSucceededEvent(productId); }
	internal static void RaiseFailed(string error) { if (purchaseFailedEvent != null) purchaseFailedEvent(error); }
	internal static void RaiseRefunded(string productId) { if (purchaseRefundedEvent != null) purchaseRefundedEvent(productId); }
}

public static class IABAndroid
{
	private static bool initialized, succeedNext;

	public static void init(string publicKey)
	{
		Debug.Log("[billing] init (public key of " + (publicKey ?? "").Length + " characters)");
		// Billing is reported as supported on the next frame whatever the key, whereas the real
		// plug-in asks the store.
		PluginCallbacks.After(typeof(IABAndroid), 0f, () =>
		{
			initialized = true;
			Debug.Log("[billing] billing supported");
			IABAndroidManager.RaiseSupported();
		});
	}

	public static void purchaseProduct(string productId)
	{
		// No store is asked: the purchase succeeds only if a test set the flag, whereas the real
		// plug-in reports the store's own result.
		bool paid = succeedNext;
		succeedNext = false;
		if (!initialized)
		{
			Debug.Log("[billing] purchaseProduct " + productId + ": billing not initialized");
			PluginCallbacks.After(typeof(IABAndroid), 0f, () => IABAndroidManager.RaiseFailed("billing not initialized"));
			return;
		}
		Debug.Log("[billing] purchaseProduct " + productId);
		PluginCallbacks.After(typeof(IABAndroid), 0f, () =>
		{
			if (paid)
			{
				Debug.Log("[billing] purchase succeeded: " + productId + " (test)");
				IABAndroidManager.RaiseSucceeded(productId);
			}
			else
			{
				Debug.Log("[billing] purchase failed: " + productId + " was not paid");
				IABAndroidManager.RaiseFailed("payment not completed for " + productId);
			}
		});
	}

	// Test hook: only the next purchase succeeds.
	public static void TestSucceedNextPurchase()
	{
		Debug.Log("[billing] TestSucceedNextPurchase");
		succeedNext = true;
	}

	// Test hook: the store reports a refund of the product on a later frame.
	public static void TestRefund(string productId)
	{
		Debug.Log("[billing] TestRefund " + productId);
		PluginCallbacks.After(typeof(IABAndroid), 0f, () =>
		{
			Debug.Log("[billing] purchase refunded: " + productId);
			IABAndroidManager.RaiseRefunded(productId);
		});
	}

	public static void TestReset()
	{
		Debug.Log("[billing] TestReset");
		PluginCallbacks.Cancel(typeof(IABAndroid));
		initialized = succeedNext = false;
	}
}
