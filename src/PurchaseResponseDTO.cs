/*
 * Server reply to a purchase: an error flag and a 64-bit zcash value.
 */
using System;

[Serializable]
public class PurchaseResponseDTO {
    public bool error;
    public long zcash;
}
