/*
 * Static soak tester: Start registers an owner and a list of message names. Each Update call from
 * the caller ticks a countdown; when it expires, one randomly chosen name is sent to the owner
 * through SendMessage and the timer is rearmed.
 */
using UnityEngine;

public class MenuTester
{
    
    private const int AUTO_START_TIME = 1;    // How much time before starting the soak test

	private static MonoBehaviour smOwner = null;
	private static string[] smActions;
	private static float smTimer;
    private static double smLastTime;

	public static void Start(MonoBehaviour owner, string[] actions, float firstTime = AUTO_START_TIME)
	{
		smOwner = owner;
		smActions = actions;
        smTimer = firstTime;
    }

	public static void Stop(Object owner)
	{
		// Only the registered owner can clear the test; a Stop from any other object is ignored.
		if (smOwner == owner)
		{
			smOwner = null;
			smActions = null;
		}
	}
    
    private static void NextAction() {
        if (GameOptions.debugSoakTest) {
            if (smActions != null && smActions.Length > 0) {
                string action = smActions[UnityEngine.Random.Range(0, smActions.Length)];
                UnityEngine.Debug.Log("[SOAK] Performing action: " + action);
                smOwner.SendMessage(action);
            } else {
                UnityEngine.Debug.Log("[SOAK] No actions found");
            }
        }
    }

	public static void Update()
	{
        // Stays idle unless the debug soak option is on and an owner is set; each call steps by
        // fixedDeltaTime, however often Update is called.
        if (GameOptions.debugSoakTest && smOwner != null) {
    		float dt = UnityEngine.Time.fixedDeltaTime;
    		if (smTimer > 0)
    		{
    			if (smTimer >= dt)
    			{
    				smTimer -= dt;
    			}
    			else
    			{
    				smTimer = 0.0f;
    				NextAction();
    				// Next action in 1-3 seconds
    				smTimer = UnityEngine.Random.Range(1, 3);
    			}
    		}
        }
	}
}
