/*
 * Declares shared contracts: a hit callback, an event-system mission-loaded handler, and four
 * rotation fallback choices.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public interface IHitReceiver {
    void Hit();
}

public interface IMissionLoaded : IEventSystemHandler {

    void MissionLoaded();
}

public enum RotationFallbackType
	{
		RotationQuaternion,
		OrientationAndAcceleration,
		MagneticField,
		AccelerationOnly,
	};
