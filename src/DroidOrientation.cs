using UnityEngine;

public class DroidOrientation : MonoBehaviour {

    private FloatFilter magneticFilter = new AngleFilter(10);

    // Use this for initialization
    void Start() {
        // Sensors must be activated before Update reads the magnetic-field rotation.
        SensorHelper.ActivateRotation();
        Sensor.Activate(Sensor.Type.MagneticField, Sensor.Delay.Game);
        Sensor.Activate(Sensor.Type.Accelerometer, Sensor.Delay.Game);
    }

    // Update is called once per frame
    void Update() {
        this.transform.rotation = SensorHelper.MagneticField();
    }
}
