/*
 * Serializable latitude/longitude pair, used for safe-house locations and snapped points.
 */
using System;
using UnityEngine;

[Serializable]
public class LatLongDTO {

    public float latitude;
    public float longitude;

    public LatLongDTO(float latitude, float longitude) {
        this.latitude = latitude;
        this.longitude = longitude;
    }
}
