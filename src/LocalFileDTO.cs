/*
 * Serializable pair of modified and created timestamps.
 */
using System;

[Serializable]
public class LocalFileDTO {
    public DateTime modified;
    public DateTime created;
}
