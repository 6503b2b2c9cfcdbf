/*
 * Serializable purchase receipt: store, transaction id and payload.
 */
using System;

[Serializable]
public class PurchaseReceiptDTO {
    public string Store;
    public string TransactionID;
    public string Payload;
}
