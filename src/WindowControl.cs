/*
 * Starts a window's open or close animation and returns how many seconds it lasts; the durations
 * are fixed per animator controller name.
 */
using UnityEngine;

public class WindowControl
{
    private static string strOpen = "Open";
    private static string strClose = "Close";

    public static float Open(GameObject obj)
    {
        obj.SetActive(true);

        return GetAnimationLength(obj, strOpen);
    }

    public static float Close(GameObject obj)
    {
        return GetAnimationLength(obj, strClose);
    }

    static float GetAnimationLength(GameObject obj, string trigger)
    {
        Animator ani = obj.GetComponent<Animator>();

        // Only the close path fires a trigger; Open just activates the object and sets no trigger.
        if (!strOpen.Equals(trigger))
        {
            ani.SetTrigger(trigger);
        }

        switch (ani.runtimeAnimatorController.name)
        {
            case "Window_LTR":
                if (strOpen.Equals(trigger))
                {
                    // W_IN_LTR
                    return 0.417f;
                }
                else
                {
                    // W_OUT_LTR
                    return 0.50f;
                }
            case "Window_UTD":
                if (strOpen.Equals(trigger))
                {
                    // W_IN_UpToDown
                    return 2.1f;
                }
                else
                {
                    // W_OUT_UpToDown
                    return 0.9f;
                }
        }

        // Controllers other than the two named ones get a 2-second default.
        return 2;
    }
}
