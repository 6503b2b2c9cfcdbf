/*
 * Runs the coin shop, listing store products from the Purchaser component on the same object.
 * Start initializes purchasing with PopulateMenu as its callback, and PopulateMenu builds one
 * button per product. Pressing a button shows the Purchasing message and, half a second later,
 * asks Purchaser to buy that product id, with onSuccess refreshing the coin label. OnEnable
 * refreshes the label each time the screen opens, and Done returns to a screen chosen by the
 * previous scene and game state.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Purchasing;
using UnityEngine.Events;

using System.Collections;
using System.Collections.Generic;


public class GetCoinsController : MonoBehaviour {

    public GameObject CoinsText;
    public GameObject MenuButtonPrefab;
    public GameObject ProductPanel;

    private GameController game;
    private Purchaser purchaser;
    /// <summary>
    /// Filled by PopulateMenu; the indices captured by the buttons point into this array.
    /// </summary>
    private Product[] products;
    private float spaceBetween = 70f;


    void Start() {
        game = GameController.Instance;
        purchaser = GetComponent<Purchaser>();
        purchaser.InitializePurchasing(PopulateMenu);
    }

    void OnEnable() {
        game = GameController.Instance;
        CoinsText.GetComponent<Text>().text = string.Empty + game.GameCoins;
    }

    public void PopulateMenu() {
        // Create the menu

        products = purchaser.getProducts();
        float y = -70f;
        for (int i = 0; i < products.Length; i++) {
            GameObject itemRow = Instantiate(MenuButtonPrefab, Vector3.zero, Quaternion.identity);
            itemRow.transform.SetParent(ProductPanel.transform, false);
            Text[] textArray = itemRow.GetComponentsInChildren<Text>();
            string title = products[i].metadata.localizedTitle;
            // Cuts the title at its first '(', so "100 Coins (Game)" becomes "100 Coins " with the
            // trailing space kept; a title that starts with '(' stays whole, because the index
            // must be above 0.
            if (title.IndexOf('(') > 0) {
                title = title.Substring(0, title.IndexOf('('));
            }

            textArray[0].text = title;
            textArray[1].text = products[i].metadata.localizedPriceString;

            Button button = itemRow.GetComponent<Button>();
            // Copy for the closure; the for loop variable is shared by all iterations.
            int index = i;
            button.onClick.AddListener(delegate { ProductButtonPressed(index); });

            game.UISetLocalY(itemRow, y);
            y -= spaceBetween;
        }
        RectTransform scrollerTransform = ProductPanel.GetComponent<RectTransform>();
        // Content height covers every row: with two products y ends at -210, giving a height of
        // 210.
        scrollerTransform.sizeDelta = new Vector2(0, -y);
    }

    public void ProductButtonPressed(int index) {
        GameController.Instance.GameMessage("Purchasing", false);
        StartCoroutine(doPurchase(index));
    }

    public IEnumerator doPurchase(int index) {
        // The purchase call starts 0.5 seconds after the Purchasing message is requested.
        yield return new WaitForSeconds(0.5f);
        Product p = products[index];
        purchaser.BuyProductID(p.definition.id, onSuccess);
    }

    public void onSuccess() {
        game.PlaySound("ItemPurchase3");
        // Shows GameCoins as it stands when the success callback runs.
        CoinsText.GetComponent<Text>().text = string.Empty + game.GameCoins;
    }

    public void DoneButtonPressed() {
        // Returns to the Equipment screen when the shop was opened from there. Otherwise the safe
        // house goes to Camera in repair mode or to SafeHouse, and any other state goes to
        // MainMenu.
        if (game.previousScene != null && game.previousScene.name == "EquipmentScreen") {
            game.GotoScreen("Equipment");
        } else if (game.CurrentState == GameController.States.InSafeHouse) {
            if (game.CurrentCameraMode == GameController.CameraModes.Repair) {
                game.GotoScreen("Camera");
            } else {
                game.GotoScreen("SafeHouse");
            }
        } else {
            game.GotoScreen("MainMenu");
        }
    }



}
