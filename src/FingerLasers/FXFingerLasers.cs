using UnityEngine;

namespace FingerLasers
{
	/// <summary>
	/// One laser trail that sweeps from just off one screen edge toward the centre. It goes Idle,
	/// then Firing after Fire(), then Cooldown after firing_t seconds, then Idle again after
	/// REQUIRED_COOLDOWN_TIME.
	/// </summary>
	class LaserSwoop
	{
		/// <summary>
		/// Describes the current state of the FingerSwoop.
		/// </summary>
		enum State
		{ 
			Idle, 
			Firing, 
			Cooldown,
		}

		State state;
		
		/// <summary>
		/// Timer that is reset to 0 on state-change
		/// </summary>
		float t;

		float firing_t;
		float y_curve_amt;
		bool fire_from_left;

		Vector2 start_pos;
		Vector2 finish_pos;
		Vector2 screen_pos;

		GameObject go;

		static float DIST_FROM_NEAR_CLIP = 0.5f;
		static float REQUIRED_COOLDOWN_TIME = 1.25f;

		/// <summary>
		/// Every state change restarts t, so each state times itself from zero.
		/// </summary>
		void switch_state(State new_state)
		{
			state = new_state;
			t = 0;
		}

		/// <summary>
		/// Runs at the end of each sweep so the next one is already placed. Start x is -0.1 or 1.1,
		/// just off screen, and y is -0.2 to 1.2. A sweep lasts 0.1 to 0.3 seconds. The trail stays
		/// disabled until Fire() turns it on.
		/// </summary>
		void set_up_for_next_firing()
		{
			// these are all ranges in viewport space
			float HORZ_SPAWN_MARGIN = 0.1f;
			float VERT_SPAWN_MARGIN = 0.2f;
			firing_t = UnityEngine.Random.Range(0.1f, 0.3f);
			y_curve_amt = UnityEngine.Random.Range( -0.1f, 0.1f );

			// vertical
			// pick a random vertical position
			// there's an inner and an outer bound,
			// the vert position is always within these bounds
			float y = UnityEngine.Random.Range(-VERT_SPAWN_MARGIN, 1 + VERT_SPAWN_MARGIN);

			// horizontal
			// pick a random position just outside the screen
			float x = fire_from_left ? -HORZ_SPAWN_MARGIN : 1 + HORZ_SPAWN_MARGIN;
			start_pos = new Vector2(x, y);
			screen_pos = start_pos;

			// determine finish position
			float x2 = fire_from_left ? 0.55f : 0.45f;
			float y2 = UnityEngine.Random.Range(0.45f, 0.55f);
			// Finish lies near the centre, slightly past it on the far side: x is 0.55 for a left
			// laser and 0.45 for a right one.
			finish_pos = new Vector2(x2, y2);

			// set world position from viewport position
			go.transform.position = UnityEngine.Camera.main.ViewportToWorldPoint(
				new Vector3(screen_pos.x, screen_pos.y, UnityEngine.Camera.main.nearClipPlane + DIST_FROM_NEAR_CLIP)
			);

			// set state
			go.GetComponent<TrailRenderer>().enabled = false;
		}

		/// <summary>
		/// Sine bulge that is zero at the start and end of the sweep and peaks halfway. With
		/// y_curve_amt 0.1, the halfway point adds 0.1 to viewport y.
		/// </summary>
		float get_y_curve_amt()
		{
			float lerp_amt = Mathf.Clamp(t / firing_t, 0, 1);
			return y_curve_amt * Mathf.Sin(Mathf.PI * lerp_amt);
		}

		void update_firing()
		{
			if (t < firing_t)
			{
				screen_pos = Vector2.Lerp(start_pos, finish_pos, t / firing_t);

				go.transform.position = UnityEngine.Camera.main.ViewportToWorldPoint(
					new Vector3(screen_pos.x, screen_pos.y + get_y_curve_amt(), UnityEngine.Camera.main.nearClipPlane + DIST_FROM_NEAR_CLIP)
				);
			}
			else
			{
				set_up_for_next_firing();
				switch_state(State.Cooldown);
			}
		}

		void update_cooldown()
		{
			if (t > REQUIRED_COOLDOWN_TIME)
			{
				switch_state(State.Idle);
			}
		}

		public void Init(GameObject new_go, bool left)
		{
			go = new_go;
			TrailRenderer tr = go.GetComponent<TrailRenderer>();
			// Each laser gets its own widths, between 25% and 100% of the prefab's.
			tr.startWidth *= UnityEngine.Random.Range( 0.25f, 1 );
			tr.endWidth *= UnityEngine.Random.Range( 0.25f, 1 );
			fire_from_left = left;
			set_up_for_next_firing();
			switch_state(State.Idle);
		}
	
		public void SetTrailColor(Color new_color)
		{
			TrailRenderer tr = go.GetComponent<TrailRenderer>();
			// Renderer.material gives this renderer its own material copy, so tinting one laser
			// leaves the others unchanged.
			tr.material.SetColor("_TintColor", new_color);
		}

		public void Fire()
		{
			go.GetComponent<TrailRenderer>().enabled = true;
			switch_state(State.Firing);
		}

		public void Update()
		{
			t += Time.deltaTime;
			switch (state)
			{
			case State.Idle:
				break;
			case State.Firing:
				update_firing();
				break;
			case State.Cooldown:
				update_cooldown();
				break;
			}
		}

		public bool InUse()
		{
			// Only Idle lasers can be fired; Firing and Cooldown both count as in use.
			return state != State.Idle;
		}
	}
};

namespace FingerLasers
{
	public class FXFingerLasers : MonoBehaviour
	{
		private const string MATERIAL_COLOR_NAME = "_TintColor";
		public GameObject prefab;
		public Animator astronaut;
		public Color leftTrailOverrideColor;
		private const int MAX_SYSTEMS = 128;
		const float ASTRONAUT_ANIM_SPEED_SLOW = 0.1f;
		const float ASTRONAUT_ANIM_SPEED_FAST = 1;
	
		int numFailureFrames;
		public int controllerFailureFrames = 2;
		public int cameraFailureFrames = 3;
	
		enum SystemState
		{
			Inactive,
			Active,
			Done,
		}
	
		SystemState system_state;
	
		/// <summary>
		/// Describes the current activity-state of user input as it pertains to this effect.
		/// </summary>
		enum ActivityState
		{
			Inactive,
			Active,
		}

		void switch_system_state(SystemState new_state)
		{
			system_state = new_state;
		}
	
		ActivityState activity_state;
		void switch_activity_state(ActivityState new_state)
		{
			activity_state = new_state;
		}
	
		/// <summary>
		/// Pick maximum of 2 lasers from the list, and fire them.
		/// </summary>
		/// <param name="list">List of lasers</param>
		void maybe_emit_trail(LaserSwoop[] list)
		{
			// Fires the first two idle lasers found. If none are idle, nothing is emitted.
			int lasers_to_fire = 2;
			for (int i = 0; i < list.Length; i++)
			{
				if (!list[i].InUse())
				{
					list[i].Fire();
					lasers_to_fire--;
					if (lasers_to_fire == 0) break;
				}
			}
		}

		LaserSwoop[] fx_left;
		LaserSwoop[] fx_right;
	
		struct ControllerData
		{
			// optimization
			// store joystick values so we 
			// don't recalcuate them more than needed
			public Vector2 last_left_pos;
			public Vector2 last_right_pos;
		}
	
		ControllerData controller_data;
	
		struct CameraData
		{
			public struct FingerData
			{
				public Vector2 prev_pos;
			};
	
			public FingerData[] finger_data;
		};
	
		CameraData camera_data;
	
		/// <summary>
		/// Returns joystick delta normalized to range [0,1]
		/// </summary>
		/// <returns>The joystick.</returns>
		float update_joystick(int joy_idx)
		{
			atrophy.Gamepad gpad = InputManager.Instance.gamepad;
			if(gpad != null && joy_idx < gpad.numJoysticks)
			{
				Vector2 new_stick = gpad.GetJoystickAt(joy_idx);
				float delta_magnitude = 0;
				// Index 0 compares with the stored left value and any other index with the right
				// one. The stored value is replaced on every call, so the delta covers one frame.
				if (joy_idx == 0)
				{
					// compare against last converted left pos for this frame
					delta_magnitude = (new_stick - controller_data.last_left_pos).magnitude;
					controller_data.last_left_pos = new_stick;
				}
				else
				{
					// compare against last converted right pos for this frame
					delta_magnitude = (new_stick - controller_data.last_right_pos).magnitude;
					controller_data.last_right_pos = new_stick;
				}
	
				// Result is 0 or 1, not a magnitude, so any stick movement since the last call
				// counts fully.
				return MathUtil.AreEqual(delta_magnitude, 0) ? 0 : 1;
			}
	
			return 0;
		}
	
		void update_fx()
		{
			for (int i = 0; i < MAX_SYSTEMS; ++i)
			{
				fx_left[i].Update();
				fx_right[i].Update();
			}
		}
	
		/// <summary>
		/// Returns a measure of input/controller activity
		/// </summary>
		/// <returns>[0,1]</returns>
		float update_controller()
		{
			float joy_activity_0 = update_joystick(0);
			{
				// bigger joy movement means higher chance of emission
				float r = UnityEngine.Random.Range(0f, 100f);
				// if activity is active, then testing against random
				// should succeed some percentage of the time
				// (this adds some visual variety)
				bool should_emit = r < (100 * joy_activity_0);
				// With activity only 0 or 1, this emits on practically every frame with movement
				// and never on a still frame.
				if (should_emit)
				{
					maybe_emit_trail(fx_left);
				}
			}
			
			float joy_activity_1 = update_joystick(1);
			{
				// bigger joy movement means higher chance of emission
				float r = UnityEngine.Random.Range(0f, 100f);
				// if activity is active, then testing against random
				// should succeed some percentage of the time
				// (this adds some visual variety)
				bool should_emit = r < (100 * joy_activity_1);
				if (should_emit)
				{
					maybe_emit_trail(fx_right);
				}
			}
	
			// Sum of two values that are each 0 or 1, so it is 0, 1 or 2. update_activity only
			// compares it with zero.
			return joy_activity_0 + joy_activity_1;
		}
	
		/// <summary>
		/// Checks for delta between past frames and current frame fingers positions
		/// </summary>
		/// <returns>[0,1]</returns>
		/// <param name="hand_idx">Hand index.</param>
		float update_hand(int hand_idx)
		{
			if (hand_idx >= 2)
			{
				return 0;
			}
	
			InputManager.HandInfo hand = InputManager.Instance.GetHandAt(hand_idx);
			if (hand == null || hand.fingers == null)
			{
				return 0;
			}
	
			float total_finger_delta = 0;
			Vector2 wrist_pos = hand.wristPos;
	
			// evaluate deltas
			for (int finger_idx = 0; finger_idx < 5; ++finger_idx)
			{
				// world to hand space
				Vector2 curr_pos = hand.fingers.pos[finger_idx];
				// Measured relative to the wrist, so moving the whole hand without moving the
				// fingers counts as no activity.
				Vector2 temp_pos = curr_pos - wrist_pos;
	
				// Ten slots, five per hand: hand 1, finger 3 uses slot 8. finger_data exists only
				// if Game.isCamera was set at Start.
				int cam_data_idx = (hand_idx * 5) + finger_idx;
				Vector2 pos_delta = temp_pos - camera_data.finger_data[cam_data_idx].prev_pos;
				camera_data.finger_data[cam_data_idx].prev_pos = temp_pos;
	
				total_finger_delta += pos_delta.magnitude;
			}
			return MathUtil.AreEqual(total_finger_delta, 0) ? 0 : 1;
		}
	
		/// <summary>
		/// Measures camera data
		/// </summary>
		/// <returns>[0,1]</returns>
		float update_camera()
		{
			float hand_activity_0 = update_hand(0);
			{
				// bigger finger movement means higher chance of emission
				float r = UnityEngine.Random.Range(0f, 100f);
				// if activity is active, then testing against random
				// should succeed some percentage of the time
				// (this adds some visual variety)
				bool should_emit = r < 100 * hand_activity_0;
				if (should_emit)
				{
					maybe_emit_trail(fx_left);
				}
			}
	
			float hand_activity_1 = update_hand(1);
			{
				// bigger finger movement means higher chance of emission
				float r = UnityEngine.Random.Range(0f, 100f);
				// if activity is active, then testing against random
				// should succeed some percentage of the time
				// (this adds some visual variety)
				bool should_emit = r < 100 * hand_activity_1;
				if (should_emit)
				{
					maybe_emit_trail(fx_right);
				}
			}
	
			return hand_activity_0 + hand_activity_1;
		}
	
		/// <summary>
		/// Updates input to FXFingerLasers
		/// 
		/// Note that FXD/FXs are updated/drawn using Unity GameObjects,
		/// Animator, Renderers, etc. They are NOT updated from down here.
		/// 
		/// </summary>
		void update_activity()
		{
			float activity = 0;
	
			if (Game.isController)
			{
				activity = update_controller();
			}
			else
			{
				activity = update_camera();
			}
	
			// keep track of max(controller, camera) number of failures
			// before transitioning to the inactive state
			if (MathUtil.AreEqual(activity, 0))
			{
				// Counts consecutive still frames, and any activity resets it. With
				// controllerFailureFrames at 2, two still frames in a row make the state Inactive.
				numFailureFrames++;
			}
			else
			{
				numFailureFrames = 0;
			}
	
			int max_failures = Game.isController ? controllerFailureFrames : cameraFailureFrames;
			bool use_inactive = numFailureFrames >= max_failures;
	
			switch_activity_state(use_inactive ? ActivityState.Inactive : ActivityState.Active);
		}

		void play_astronaut_shake_anim()
		{
			if (astronaut)
			{
				astronaut.speed = ASTRONAUT_ANIM_SPEED_SLOW;
				astronaut.Play("astronaut_shake");
			}
		}

		/// <summary>
		/// Specialty function to manage how we handle the center lasers
		/// </summary>
		public TrailRenderer[] fx_center;
		public ParticlePlayground.PlaygroundParticlesC playground;
		enum CenterFXState
		{
			FadingIn,
			FadingOut,
		}
		CenterFXState center_state = CenterFXState.FadingOut;
		float center_alpha = 0;
		float center_state_t = 0;

		const float CENTER_FX_DELAY_TIME = 0.25f;
		const float CENTER_FX_MIN_FADE_IN_TIME = 0.35f;
		void set_center_fx_alpha()
		{
			for (int i = 0; i < fx_center.Length; i++)
			{
				Color trc = fx_center[i].material.GetColor( MATERIAL_COLOR_NAME );
				trc.a = center_alpha;
				fx_center[i].material.SetColor(MATERIAL_COLOR_NAME, trc);
			}
		}
		/// <summary>
		/// FadingIn lasts at least CENTER_FX_MIN_FADE_IN_TIME even without activity. Alpha starts
		/// rising after CENTER_FX_DELAY_TIME at 1 per second, so going from 0 to full takes about
		/// 1.25 s. Particle emission starts only while activity continues past the minimum fade-in
		/// time.
		/// </summary>
		void update_center_fx(bool have_activity)
		{
			center_state_t += Time.deltaTime;
			switch (center_state)
			{
			case CenterFXState.FadingIn:
				if( have_activity || center_state_t < CENTER_FX_MIN_FADE_IN_TIME )
				{
					if( center_state_t >= CENTER_FX_DELAY_TIME )
					{
						center_alpha = Mathf.Clamp(center_alpha + Time.deltaTime, 0.0f, 1.0f);
					}

					if(have_activity && center_state_t > CENTER_FX_MIN_FADE_IN_TIME)
					{
						if( playground && !playground.emit )
						{
							playground.Emit(true);
						}
					}
				}
				else
				{
					if( playground )
					{
						playground.Emit(false);
					}
					center_state = CenterFXState.FadingOut;
					center_state_t = 0;
				}
				break;

			case CenterFXState.FadingOut:
				if(have_activity)
				{
					center_state = CenterFXState.FadingIn;
					center_state_t = 0;
				}
				else
				{
					center_alpha = Mathf.Clamp(center_alpha - Time.deltaTime, 0.0f, 1.0f);
				}
				break;
			}

			set_center_fx_alpha();
		}

		void Start()
		{
			controller_data.last_left_pos = Vector2.zero;
			controller_data.last_right_pos = Vector2.zero;
			// update_hand relies on this allocation, which happens only in camera mode.
			if (Game.isCamera)
			{
				// camera mode expects 10 fingers (2x5 different hands)
				int NUM_FINGERS = 10;
				camera_data.finger_data = new CameraData.FingerData[NUM_FINGERS];
				for (int i = 0; i < camera_data.finger_data.Length; ++i)
				{
					camera_data.finger_data[i].prev_pos = Vector2.zero;
				}
			}

			switch_system_state(SystemState.Inactive);
			switch_activity_state(ActivityState.Active);
	
			// 128 lasers per side, so 256 prefab instances are created up front and reused.
			fx_left = new LaserSwoop[MAX_SYSTEMS];
			fx_right = new LaserSwoop[MAX_SYSTEMS];
			for (int i = 0; i < MAX_SYSTEMS; ++i)
			{
				fx_left[i] = new LaserSwoop();
				fx_left[i].Init(Instantiate( prefab, Vector3.zero, Quaternion.identity ) as GameObject, true);
	
				fx_right[i] = new LaserSwoop();
				fx_right[i].Init(Instantiate( prefab, Vector3.zero, Quaternion.identity ) as GameObject, false);
			}

			// Optional: we can use different colors per-controller if desired.
			if( Game.isController )
			{
				// Only left lasers get the override colour, and only in controller mode.
				for(int i=0; i < MAX_SYSTEMS; ++i)
				{
					fx_left[i].SetTrailColor( leftTrailOverrideColor );
				}
			}

			// preset
			set_center_fx_alpha();
		}
	
		void LateUpdate()
		{
			if (GameManager.Instance.paused) return;
	
			switch (system_state)
			{
			case SystemState.Inactive:

				// Waits for the unleash phase, then plays the shake animation at slow speed and
				// starts tracking.
				if (GameManager.Instance.phaseManager is UnleashPhase)
				{
					play_astronaut_shake_anim();
					switch_system_state(SystemState.Active);
				}
				break;
			case SystemState.Active:
                    
				if (GameManager.Instance.phaseManager is UnleashPhase)
				{
					UnleashPhase phase_manager = GameManager.Instance.phaseManager as UnleashPhase;
					// When the phase is not listening, activity_state keeps its last value.
					if (phase_manager.IsListeningForActivity())
					{
						update_activity();
						if (activity_state == ActivityState.Active)
						{
							// Notify the phase-manager we've seen activity,
							// and can proceed to the next phase.
							phase_manager.NotifyOfActivity();
						}
					}
				}
				else
				{
					if( playground )
					{
						playground.Emit(false);
					}

					// Done is final. It keeps updating the lasers and fades the centre out, so
					// sweeps already in flight finish.
					switch_system_state(SystemState.Done);
				}
	
				// astronaut animation speed has to 
				// obey the same defaults as in FXFingerDefault
				if (astronaut)
				{
					astronaut.speed = activity_state == ActivityState.Inactive  
						? ASTRONAUT_ANIM_SPEED_SLOW : ASTRONAUT_ANIM_SPEED_FAST;
				}
	
				update_fx();
                    
				update_center_fx(activity_state == ActivityState.Active);

                break;

			case SystemState.Done:

				update_fx();
				update_center_fx(false);

				break;
			}       
		}
	}
};
