/*
 * Registers three fixed products plus one product per car, named "car" followed by the car's
 * index, then waits for the store to call OnInitialized before prices or purchases work. Callers
 * use the price getters and Buy methods, and the store answers later through ProcessPurchase or
 * OnPurchaseFailed. ProcessPurchase unlocks by product id, updates whichever car, popup or group
 * screen is open, then counts the purchase in SaveGame and reports it to analytics. "noads" has no
 * branch of its own and only goes through the shared steps at the end.
 */
using UnityEngine;
using UnityEngine.Purchasing;

/// <summary>
/// Store front for the non-consumable products. Every unlock happens in ProcessPurchase, which the
/// store calls only for a paid or restored purchase.
/// </summary>
public class UnityIAPManager : MonoBehaviour, IStoreListener
{
    private const string NoAdsId = "noads";
    private const string UnlockAllId = "unlockall";
    private const string ChapterId = "chapter3";
    private const string CarPrefix = "car";

    public static UnityIAPManager Instance { get; private set; }

    private IStoreController _controller;
    private IExtensionProvider _extensions;

    private void Awake()
    {
        Instance = this;
    }

    private void Start()
    {
        var builder = ConfigurationBuilder.Instance(StandardPurchasingModule.Instance());
        builder.AddProduct(NoAdsId, ProductType.NonConsumable);
        builder.AddProduct(UnlockAllId, ProductType.NonConsumable);
        builder.AddProduct(ChapterId, ProductType.NonConsumable);
        // Car ids run from 0 to Cars.Count - 1, so with 4 cars the store knows car0 to car3.
        // CarModifier.Instance must already exist when this Start runs.
        for (var i = 0; i < CarModifier.Instance.Cars.Count; i++)
        {
            builder.AddProduct(CarPrefix + i, ProductType.NonConsumable);
        }
        UnityPurchasing.Initialize(this, builder);
    }

    public string GetNoAdsPrize() { return GetPrize(NoAdsId); }
    public string GetCarPrize(int id) { return GetPrize(CarPrefix + id); }
    public string GetUnlockAllPrize() { return GetPrize(UnlockAllId); }
    public string GetChapterPrize() { return GetPrize(ChapterId); }

    public void BuyNoAds() { Buy(NoAdsId); }
    public void BuyCar(int id) { Buy(CarPrefix + id); }
    public void BuyAllCars() { Buy(UnlockAllId); }
    public void BuyChapter3() { Buy(ChapterId); }

    public void RestorePurchases()
    {
        // Does nothing until OnInitialized has stored the extensions.
        if (_extensions != null) _extensions.GetExtension<IAppleExtensions>().RestoreTransactions(null);
    }

    private string GetPrize(string id)
    {
        // Before initialization, or for an id the store doesn't list, the price text is an empty
        // string.
        var product = _controller != null ? _controller.products.WithID(id) : null;
        return product != null ? product.metadata.localizedPriceString : string.Empty;
    }

    private void Buy(string id)
    {
        // A purchase asked for before initialization is dropped without any callback.
        if (_controller != null) _controller.InitiatePurchase(id);
    }

    public void OnInitialized(IStoreController controller, IExtensionProvider extensions)
    {
        _controller = controller;
        _extensions = extensions;
    }

    public void OnInitializeFailed(InitializationFailureReason error)
    {
        Debug.Log("IAP init failed: " + error);
    }

    public void OnPurchaseFailed(Product product, PurchaseFailureReason reason)
    {
        Debug.Log("IAP failed: " + (product != null ? product.definition.id : "?") + " " + reason);
    }

    public PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e)
    {
        var id = e.purchasedProduct.definition.id;
        // This is null when no car screen is open, so each use of it checks first.
        var carUi = FindObjectOfType<CarModifierUi>();

        if (id == UnlockAllId)
        {
            CarModifier.Instance.UnlockAllCars();
            if (carUi != null) carUi.PurhaseAllCompleted();
        }
        else if (id == ChapterId)
        {
            UnlockChapter3();
        }
        else if (id.StartsWith(CarPrefix))
        {
            // The index is the text after the prefix, so "car12" gives 12. When the car screen is
            // open it handles the purchase; otherwise CarModifier.UnlockCar is called directly.
            var carId = int.Parse(id.Substring(CarPrefix.Length));
            if (carUi != null) carUi.PurchaseCar(carId);
            else CarModifier.Instance.UnlockCar(carId);
            var carIap = MenuPopUpContainer.Instance.CarIapPopup;
            if (carIap.gameObject.activeSelf) carIap.GetComponent<CarIapUi>().BuyCompleted();
        }

        // Any purchase removes the ads.
        SaveGame.Instance.IAPDone++;
        // IAPDone is a count rather than a flag, and callers test it with > 0. A restore that
        // delivers several products raises it once for each.
        SaveGame.Instance.SaveStats();
        if (MenuPopUpContainer.Instance.NoAdsPopup.gameObject.activeSelf) MenuPopUpContainer.Instance.NoAdsPopup.Close();
        if (CustomAnalytics.Instance != null) CustomAnalytics.Instance.CustomEvent(CustomAnalytics.PurhacedDone, new System.Collections.Generic.Dictionary<string, object> { { "Product", id } });
        // Complete tells the store the purchase has been handled, so it is not delivered again.
        return PurchaseProcessingResult.Complete;
    }

    private static void UnlockChapter3()
    {
        // This does not save by itself; the SaveStats call in ProcessPurchase writes the flag.
        SaveGame.Instance.Chap3 = 1;
        var groups = FindObjectOfType<GroupSelectionUi>();
        if (groups != null) groups.Group3Unlocked();
    }
}
