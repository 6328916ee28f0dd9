/*
 * Describes one beat layout as a Unity component: the control modes and memory slots it is
 * available in, the beats to spawn, and how many beats the player needs to advance at each
 * difficulty. available combines a bit test of controlMask against the current control mode with
 * the memory restrictions. SpawnBeats instantiates each qualifying entry's prefab and initialises
 * it with the PlayerLaser on the same object. GetRequiredBeatsToAdvance picks the count by mode
 * and difficulty.
 */
using UnityEngine;
using System.Collections.Generic;

public class BeatLayout : MonoBehaviour
{
    public string description;
    public int numBeatsRequiredToAdvanceEasy;
    public int numBeatsRequiredToAdvanceMedium;
    public int numBeatsRequiredToAdvanceHard;
	
	public Game.ControlMask controlMask = Game.ControlMask.Gamepad;
	
	public List<MemoryID> memoryRestrictions = new List<MemoryID>();
	
    public List<BeatSpawnInfo> beatList = new List<BeatSpawnInfo>();

    static bool CAMERA_CONTROL_ALWAYS_USES_EASY_BEAT_COUNT = true;

    public PlayerLaser laser {
        get {
            return this.GetComponent<PlayerLaser>();
        }
    }

	public bool available {
		get {
			// controlMask is read as a bit set indexed by the numeric value of Game.controlMode;
			// for example, a mode with value 1 tests bit 1 << 1 = 2.
			return (int) (this.controlMask & (Game.ControlMask) (1 << (int) Game.controlMode)) != 0 && this.memoryOk;
		}
	}
	
	bool memoryOk {
		get {
			// A null or empty list means no restriction; otherwise the current level and memory
			// index must both match at least one entry.
			if( this.memoryRestrictions == null || this.memoryRestrictions.Count == 0 ) {
				return true;
			}
			for( int i = 0; i < this.memoryRestrictions.Count; i++ ) {
				MemoryID id = this.memoryRestrictions[i];
				
				if( GameManager.Instance.levelIndex == id.levelIndex && GameManager.Instance.memoryIndex == id.memoryIndex ) {
					return true; 
				}
			}
			return false;
		}
	}

    //Note: also initializes beats inside
    public List<Beat> SpawnBeats()
    {
        var playerLaser = this.GetComponent<PlayerLaser>();
        List<Beat> spawnedBeats = new List<Beat>(beatList.Count);
        for (int i = 0; i < beatList.Count; i++)
        {
            BeatSpawnInfo b = beatList[i];

            // Entries above the current difficulty are skipped, so the returned list can be
            // shorter than beatList.
            if (Game.difficulty < b.minDifficulty)
                continue;

            // A missing prefab is logged and skipped rather than stopping the rest of the layout.
            if (!b.prefab)
            {
                Debug.LogError("null prefab");
                continue;
            }

            Beat beat = GameObject.Instantiate(b.prefab);
            beat.Init(playerLaser, b);
            spawnedBeats.Add(beat);
        }

        return spawnedBeats;
    }

    //wrapper if I want to customize and return different values for AT
    public int GetRequiredBeatsToAdvance()
    {
        // While the static flag is set, camera control ignores difficulty entirely.
        if (Game.controlMode == Game.ControlMode.Camera && CAMERA_CONTROL_ALWAYS_USES_EASY_BEAT_COUNT) {
            return numBeatsRequiredToAdvanceEasy;
		}

		switch(Game.difficulty) {
			case Game.Difficulty.Easy:
				return numBeatsRequiredToAdvanceEasy; 
			case Game.Difficulty.Normal: 
				return numBeatsRequiredToAdvanceMedium;
			// Every difficulty other than Easy and Normal falls through to the hard count.
			default:
				return numBeatsRequiredToAdvanceHard;
		}
    }
}
