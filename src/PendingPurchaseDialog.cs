/*
 * Shows a waiting dialog while a purchase runs and reports the outcome once through a callback,
 * where success means no failure reason. If the result arrives while this dialog is not
 * MenuController's KeyMenu, finishing is deferred until the dialog is next enabled.
 */
using System;
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.UI;

public class PendingPurchaseDialog : Singleton<PendingPurchaseDialog>
{
	private Action<bool> callback;
	private bool finishedPurchase;
	private PurchaseFailureReason? failureReason;

	protected void Awake()
	{
		Register();

		Market.PurchaseCompleted += OnPurchaseCompleted;
	}

	protected void Start()
	{
		finishedPurchase = false;
	}

	private void OnPurchaseCompleted(PurchaseFailureReason? failureReason)
	{
		this.failureReason = failureReason;
		if (MenuController.Shared.KeyMenu.gameObject == gameObject)
		{
			PurchaseFinalisor();
		}
		else
		{
			finishedPurchase = true;
		}
	}

	public void Show(Action purchaseInitiator, Action<bool> callback)
	{
		this.callback = callback;
		MenuController.Shared.Show(this);

		purchaseInitiator();
	}

	void OnEnable()
	{
		if (finishedPurchase)
		{
			PurchaseFinalisor();
		}
		finishedPurchase = false;
	}

	private void PurchaseFinalisor()
	{
		if (callback != null)
		{
			// Cleared after the call so the same callback is never invoked twice.
			callback(failureReason == null);
			callback = null;
		}

		MenuController.Shared.Hide(this);
	}
}
