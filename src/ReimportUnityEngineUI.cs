/*
 * Declares an empty class that holds no state or behavior.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class ReimportUnityEngineUI
{

}
