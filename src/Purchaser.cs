using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Purchasing;


/// <summary>
/// Sells the coin packs through the store; a paid receipt is credited by the server.
/// </summary>
public class Purchaser : MonoBehaviour, IStoreListener {

    private static string[] coinPacks = new string[] { "zcash_100", "zcash_500", "zcash_1200", "zcash_3000" };

    private IStoreController storeController;
    private UnityAction whenReady;
    private UnityAction onSuccess;


    public void InitializePurchasing(UnityAction whenReady) {
        this.whenReady = whenReady;
        ConfigurationBuilder builder = ConfigurationBuilder.Instance(StandardPurchasingModule.Instance());
        foreach (string id in coinPacks) {
            builder.AddProduct(id, ProductType.Consumable);
        }
        UnityPurchasing.Initialize(this, builder);
    }

    public Product[] getProducts() {
        return storeController.products.all;
    }

    public void BuyProductID(string productId, UnityAction onSuccess) {
        this.onSuccess = onSuccess;
        storeController.InitiatePurchase(productId);
    }

    public void OnInitialized(IStoreController controller, IExtensionProvider extensions) {
        storeController = controller;
        whenReady();
    }

    public void OnInitializeFailed(InitializationFailureReason error) {
        Debug.Log("Purchasing failed to initialize: " + error);
    }

    /// <summary>
    /// The server's zcash becomes the player's coins before onSuccess runs.
    /// </summary>
    public PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs args) {
        PurchaseReceiptDTO receipt = JsonUtility.FromJson<PurchaseReceiptDTO>(args.purchasedProduct.receipt);
        PlayerService.checkPurchase(receipt, delegate (bool result, PurchaseResponseDTO purchaseResponseDTO) {
            if (result) {
                GameController.Instance.GameCoins = (int)purchaseResponseDTO.zcash;
                onSuccess();
            } else {
                Debug.Log("Purchase not credited: " + receipt.TransactionID);
            }
        });
        return PurchaseProcessingResult.Complete;
    }

    public void OnPurchaseFailed(Product product, PurchaseFailureReason reason) {
        Debug.Log("Purchase failed: " + product.definition.id + " " + reason);
    }
}
