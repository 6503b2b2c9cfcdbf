/*
 * Runs the equipment shop: the player buys and refunds items with coins, and on Done the bought
 * items take effect in the game. OnEnable saves the current energy and health and builds one row
 * per item through PopulateInventory. Each row's button calls UseButtonPressed, which flips the
 * item's EquipmentPurchased flag, moves coins and rebuilds the rows. Food and Medic change energy
 * and health on the shared GameController at once, and tempEnergy and tempHealth hold the level
 * including those pending boosts. OnDisable restores the saved levels unless obtainPurchased has
 * committed them, and obtainPurchased also marks items obtained and reports them to analytics and
 * PlayerService.
 */
using UnityEngine;
using UnityEngine.UI;

using System.Collections.Generic;

public class EquipmentController : MonoBehaviour {

		public GameObject ItemRowPrefab;
		public GameObject InventoryContent;
		public GameObject CoinsText;

		private GameController game;
		private Text coinsText;

		/// <summary>
		/// Energy level when the screen opened, without any pending Food boost; OnDisable returns
		/// to it when no Food was committed.
		/// </summary>
		private float saveEnergy;
		private float saveHealth;
		/// <summary>
		/// Set only by obtainPurchased when a purchased Food item is committed, and cleared on
		/// every OnEnable, so it decides whether OnDisable rolls energy back.
		/// </summary>
		private bool isEnergyChanged;
		private bool isHealthChanged;
		/// <summary>
		/// Target energy including the Count of every Food item bought but not yet obtained;
		/// setEnergy moves the real level to it.
		/// </summary>
		private float tempEnergy;
		private float tempHealth;

		/// <summary>
		/// Vertical step between rows; the content height grows by this much per row.
		/// </summary>
		private float spaceBetween = 60f;


		void OnEnable() {
				// game must be set before PopulateInventory, which reads the item arrays from it.
				game = GameController.Instance;
				coinsText = CoinsText.GetComponent<Text>();
				coinsText.text = string.Empty + game.GameCoins;

				PopulateInventory();

				// Saved before the boosts are re-added below, so it holds the level without
				// pending purchases, which is what OnDisable restores.
				saveEnergy = game.EnergyPercent;
				saveHealth = game.HealthPercent;
				isEnergyChanged = false;
				isHealthChanged = false;

				tempEnergy = saveEnergy;
				tempHealth = saveHealth;

				// Food and Medic still bought from an earlier visit get back the boost that
				// OnDisable took, so Done and a refund start from it.
				for (int i = 0; i < game.Equipment.Length; i++) {
						if (game.EquipmentPurchased[i] && game.Equipment[i].Type == "Food") {
								tempEnergy += game.Equipment[i].Count;
						} else if (game.EquipmentPurchased[i] && game.Equipment[i].Type == "Medic") {
								tempHealth += game.Equipment[i].Count;
						}
				}
				// setEnergy applies only the difference from the current level, so the boost is
				// not added twice.
				setEnergy(tempEnergy);
				setHealth(tempHealth);
		}

		/// <summary>
		/// Leaving the screen without Done withdraws pending Food and Medic boosts but keeps the
		/// purchased flags, so OnEnable can add them back on the next visit.
		/// </summary>
		void OnDisable() {
				if (!isEnergyChanged) {
						setEnergy(saveEnergy);
				}
				if (!isHealthChanged) {
						setHealth(saveHealth);
				}
		}

		/// <summary>
		/// Rebuilds every row from scratch. Null items are skipped without leaving a gap, since y
		/// only moves when a row is placed.
		/// </summary>
		public void PopulateInventory() {
				ClearList();
				float y = -3f; //Start

				for (int i = 0; i < game.Equipment.Length; i++) {
						ItemDTO item = game.Equipment[i];

						if (item != null) {
								GameObject itemRow = Instantiate(ItemRowPrefab, Vector3.zero, Quaternion.identity);
								Button button = itemRow.GetComponent<Button>();

								Transform panel = itemRow.transform.Find("Panel");

								string itemName = item.Type;
								// A non-empty Subtype takes the place of Type, both as the
								// ScreenNames key and as the name the click handler receives.
								if (item.Subtype != null && item.Subtype != string.Empty) {
										itemName = item.Subtype;
								}

								Text[] textArray = itemRow.GetComponentsInChildren<Text>();
								if (game.ScreenNames.ContainsKey(itemName)) {
										itemName = game.ScreenNames[itemName];
								}
								textArray[0].text = itemName;

								// Free or already obtained items show a check and cannot be
								// clicked; purchased but not yet obtained items show a check but
								// stay clickable, so a second click refunds them.
								if (item.Price == 0f || game.EquipmentObtained[i]) {
										setCheck(itemRow, textArray);
										itemRow.GetComponent<Button>().interactable = false;
								} else if (game.EquipmentPurchased[i]) {
										setCheck(itemRow, textArray);
								} else {
										textArray[1].text = string.Empty + item.Price;
								}

								addImage(item, panel);

								// Copies made for the closure; a for loop variable is shared by
								// all iterations, so without them every button would see the final
								// index.
								int indexCopy = i;
								string nameCopy = itemName;
								button.onClick.AddListener(delegate() { UseButtonPressed(indexCopy, nameCopy); });

								itemRow.transform.SetParent(InventoryContent.transform, false);

								game.UISetLocalY(itemRow, y);
								y -= spaceBetween;
								RectTransform scrollerTransform = InventoryContent.GetComponent<RectTransform>();
								// Content height follows the rows placed so far: after three rows
								// y is -3 - 180 = -183, so the height is 183.
								scrollerTransform.sizeDelta = new Vector2(0, -y);
						}
				}
		}

		/// <summary>
		/// Marks a row as owned; the price text is emptied in place of a price.
		/// </summary>
		private void setCheck(GameObject itemRow, Text[] textArray) {
				Transform check = itemRow.transform.Find("CheckImage");
				if (check != null) check.gameObject.SetActive(true);
				textArray[1].text = string.Empty;
		}

		/// <summary>
		/// Sets the row image only when a texture exists under the item's Subtype; otherwise the
		/// prefab's image is left as it is.
		/// </summary>
		private void addImage(ItemDTO item, Transform itemParent) {
				if (item.Subtype != null && game.EquipmentTextures.ContainsKey(item.Subtype)) {
						RawImage rawImage = itemParent.GetComponentInChildren<RawImage>();
						rawImage.texture = game.EquipmentTextures[item.Subtype];
				}
		}

		private void ClearList() {
				foreach (Transform child in InventoryContent.transform) {
						Destroy(child.gameObject);
				}
		}

		/// <summary>
		/// Toggles purchase. The affordability check uses the raw Price, while the coins charged
		/// and refunded use Price rounded to an int.
		/// </summary>
		public void UseButtonPressed(int index, string itemName) {
				Debug.Log("UseButtonPressed() " + itemName);
				ItemDTO itemDTO = game.Equipment[index];

				if (!game.EquipmentPurchased[index]) {
						if (game.GameCoins >= itemDTO.Price) {
								game.PlaySound("ItemPurchase3");
								game.GameCoins -= Mathf.RoundToInt(itemDTO.Price);
								coinsText.text = string.Empty + game.GameCoins;

								// The flag is set before the rebuild so the new row shows the
								// check.
								game.EquipmentPurchased[index] = true;

								PopulateInventory();

								if (itemDTO.Type == "Food") {

										// The boost applies at once, and tempEnergy rises by the
										// same Count so later setEnergy calls keep it. For
										// example, energy 70 plus Food Count 30 gives tempEnergy
										// 100.
										game.AddEnergy(itemDTO.Count);
										tempEnergy += itemDTO.Count;

								} else if (itemDTO.Type == "Medic") {

										game.AddHealth(itemDTO.Count);
										tempHealth += itemDTO.Count;
								}
						}
				} else {
						// A refund needs no coin check and returns the rounded price.
						game.GameCoins += Mathf.RoundToInt(itemDTO.Price);
						coinsText.text = string.Empty + game.GameCoins;

						game.EquipmentPurchased[index] = false;

						PopulateInventory();

						if (itemDTO.Type == "Food") {
								// The target drops by Count and setEnergy moves the real level to
								// it; with energy 100 and Count 30, it goes back to 70.
								tempEnergy -= itemDTO.Count;
								setEnergy(tempEnergy);
						} else if (itemDTO.Type == "Medic") {
								tempHealth -= itemDTO.Count;
								setHealth(tempHealth);
						}
				}
		}

		/// <summary>
		/// Commits every purchased item. Food and Medic reapply the temp targets and set the
		/// changed flags so OnDisable keeps them. Ammo counts add up and are applied to all weapons
		/// once, and the other Prop and Weapon items act on the GameController.
		/// </summary>
		private void obtainPurchased() {
				int extraAmmo = 0;
				List<string> itemList = new List<string>();
				int totalPrice = 0;
				for (int i = 0; i < game.Equipment.Length; i++) {
						if (game.EquipmentPurchased[i]) {
								ItemDTO itemDTO = game.Equipment[i];
								// Item key sent to the server and analytics, in the form
								// Type.Subtype.
								itemList.Add(itemDTO.Type + "." + itemDTO.Subtype);
								totalPrice += Mathf.RoundToInt(itemDTO.Price);
								if (itemDTO.Type == "Food") {
										setEnergy(tempEnergy);
										isEnergyChanged = true;
								} else if (itemDTO.Type == "Medic") {
										setHealth(tempHealth);
										isHealthChanged = true;
								} else if (itemDTO.Type == "Prop") {
										if (itemDTO.Subtype == "Ammo") {
												extraAmmo += itemDTO.Count;
										} else if (itemDTO.Subtype == "Backpack") {
												game.UseBackpack(true);
										} else if (itemDTO.Subtype == "WalkieTalkie") {
												game.Mm.addVisibilityRange = itemDTO.Count;
												game.hasWalkieTalkie = true;
										}
								} else if (itemDTO.Type == "Weapon") {
										game.AddWeapon(itemDTO);
								}

								// The item moves from purchased to obtained, so its row becomes
								// disabled and OnEnable no longer re-adds its boost.
								game.EquipmentPurchased[i] = false;
								game.EquipmentObtained[i] = true;
						}
				}
				game.AddExtraAmmoToAll(extraAmmo);

				if (itemList.Count > 0) {
						sendEquipmentPurchasedStats(itemList);
						// On success the coin count is replaced by the server's zcash value; on
						// failure only a log entry is written and the local deduction stays.
						PlayerService.buyProducts(itemList.ToArray(), totalPrice, delegate (bool _result, PlayerDTO playerDTO) {
								if (_result) {
										GameController.Instance.GameCoins = (int)playerDTO.zcash;
								} else {
										Debug.Log("buyProducts failed");
								}
						});
				}
		}

		/// <summary>
		/// Sends one analytics event holding the loaded mission's id and the comma-joined item
		/// keys.
		/// </summary>
		private void sendEquipmentPurchasedStats(List<string> itemList) {
				Dictionary<string, object> dict = new Dictionary<string, object>();
				dict.Add("missionid", GameController.Instance.Mm.loadedMission.MissionId);
				dict.Add("items", string.Join(",", itemList.ToArray()));
				UnityEngine.Analytics.Analytics.CustomEvent("EquipmentPurchased", dict);
		}

		void Update() {

				// Escape works like the Done button.
				if (Input.GetKeyDown(KeyCode.Escape)) {
						DoneButtonPressed();
				}
		}

		public void GetCoinsButtonPressed() {
				game.GotoScreen("GetCoins");
		}

		public void DoneButtonPressed() {
				// Purchases are committed before any navigation, so the changed flags are already
				// set when the screen closes.
				obtainPurchased();
				// In the safe house, map mode returns to the SafeHouse screen, and otherwise the
				// previous screen opens and the next wave starts; outside the safe house the
				// mission starts.
				if (game.CurrentState == GameController.States.InSafeHouse) {
						if (game.isMapMode) {
								game.GotoScreen("SafeHouse");
						} else {
								game.GotoPreviousScreen();
								game.NextWave(string.Empty);
						}
				} else {
						game.StartMission();
				}
		}

		/// <summary>
		/// Turns an absolute target into a delta for AddEnergy. Current 70 and target 100 add 30;
		/// values within float tolerance add nothing.
		/// </summary>
		private void setEnergy(float value) {
				if (!Mathf.Approximately(game.EnergyPercent, value)) {
						game.AddEnergy(value - game.EnergyPercent);
				}
		}

		/// <summary>
		/// Same as setEnergy, for health through AddHealth.
		/// </summary>
		private void setHealth(float value) {
				if (!Mathf.Approximately(game.HealthPercent, value)) {
						game.AddHealth(value - game.HealthPercent);
				}
		}





}
