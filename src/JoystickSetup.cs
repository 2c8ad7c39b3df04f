using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Random = UnityEngine.Random;

public class JoystickSetup : MonoBehaviour {

    public List<RuntimePlatform> supportedPlatforms;
	public string[] patterns;
	[InputAssigment] public InputSetup.InputAssignment[] assignments;
	
	[AxisAlias, UnityEngine.Serialization.FormerlySerializedAs("aliases")]
	public List<InputSetup.AxisAlias> axisAliases;
	
	[KeyCodeAlias]
	public List<InputSetup.KeyCodeAlias> keyCodeAliases;

    public bool IsPlatformSupported()
    {
        // Default to all if no list is present
        if (supportedPlatforms == null)
            return true;

        // Default to all if the list is empty
        if (supportedPlatforms.Count <= 0)
            return true;

        return supportedPlatforms.Contains(Application.platform);
    }

    /** Converts the given keyCode to the joystick specific version.
     * For instance, KeyCode.JoystickButton0 is converted into
     * KeyCode.Joystick1Button0 (if joystickIndex is 0). */
    public static KeyCode ConvertKeyCode(KeyCode keyCode, int joystickIndex)
    {
        // Only convert if we have a positive index
        if (joystickIndex < 0)
            return keyCode;

        // The amount of KeyCodes for each joystick
        int keyCodesPerJoystick = 20;
        int keyCodeOffset = (joystickIndex + 1)*keyCodesPerJoystick;
			     
        return (KeyCode)((int)keyCode + keyCodeOffset);
    }

    /** Converts the given axisName to the joystick specific version. */
    public static string ConvertAxisName(string axisName, int joystickIndex)
    {
        // Only convert if we have a positive index
        if (joystickIndex < 0)
            return axisName;

        string joystickString = "Joystick";
        int joystickIndexInName = axisName.IndexOf(joystickString);

        if (joystickIndexInName < 0)
        {
            Debug.LogError("AxisName "+axisName+" did not contain prefix: "+joystickString);
            return axisName;
        }


        // Get the index after the joystickString (Joystick)
        int indexAfterJoystick = joystickIndexInName + joystickString.Length;
        
        // Add one to shift [0,1,2] index to Joystick[1,2,3] assignment
        string axisNameWithJoystickIndex = axisName.Insert(indexAfterJoystick, "" + (joystickIndex + 1));
        
        return axisNameWithJoystickIndex;
    }
}
