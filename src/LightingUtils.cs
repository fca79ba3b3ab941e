/*
 * Finds the scene light whose name matches the given one and publishes its direction to all
 * shaders as the global vector _MainLightDirection. A null or empty name does nothing. If the
 * light is missing, not directional, or the scene has no lights, an error is logged and the global
 * is left unchanged.
 */
using UnityEngine;

public static class LightingUtils
{
    public static void GetAndSetMainLightOnShaders(string a_MainLightName)
    {
        if (!string.IsNullOrEmpty(a_MainLightName))
        {
            Light[] lights = (Light[])Object.FindObjectsOfType(typeof(Light));

            if (lights != null && lights.Length > 0)
            {
                Light mainLight = System.Array.Find(lights,
                                            (Light a) => a_MainLightName == a.name);

                if (mainLight == null)
                {
                    Debug.LogError(string.Format(
                        "Mission.GetAndSetMainLightOnShaders(): The main light '{0}' could not be found!",
                        a_MainLightName));
                    return;
                }
                if (mainLight.type != LightType.Directional)
                {
                    Debug.LogError(string.Format(
                        "Mission.GetAndSetMainLightOnShaders(): The main light '{0}' is supposed to be directional",
                        a_MainLightName));
                    return;
                }

                // The vector is the negated forward direction, so it points toward the light. A
                // light facing straight down, forward (0,-1,0), gives (0,1,0).
                Shader.SetGlobalVector("_MainLightDirection", -(mainLight.transform.forward));
            }
            else
            {
                Debug.LogError("Mission.GetAndSetMainLightOnShaders(): A main light has been specified but no lights can be found in the scene");
            }
        }
    }
}
