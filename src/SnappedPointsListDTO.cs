/*
 * Wrapper for a "snappedPoints" JSON array. Each point has a location, an original index and a
 * place id.
 */
using System;

[Serializable]
public class SnappedPointsListDTO {
    public SnappedPointsListItemDTO[] snappedPoints;

}

[Serializable]
public class SnappedPointsListItemDTO {
    public LatLongDTO location;
    public int originalIndex;
    public string placeId;

    /// <summary>
    /// angle, dist and used are extra per-point fields.
    /// </summary>
    public float angle;
    public float dist;

    public bool used;
}
