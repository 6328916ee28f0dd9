/*
 * Drives Vector3 values from the beat clock and applies them to a transform. LinearAnimVector3 and
 * ToggleAnimVector3 each keep their own timer and recompute value in Update. Both scale time by
 * Metronome.Instance.timePerBeat, so their periods are counted in beats. SimpleAnimVector3
 * serializes one animation object of each kind and forwards Reset, Update and value to whichever
 * one its type selects. SimpleAnim calls Reset once in Start, then each frame advances the
 * selected animation and writes its value into position, Euler rotation or local scale.
 */
using UnityEngine;
using System;

[System.Serializable]
public class LinearAnimVector3: ISimpleAnimVector3
{
	// This object moves linearly from start to end over the specified period (in beats)
	
	private float t = 0;
	
	public Vector3 start = Vector3.one;
	public Vector3 end = Vector3.one;
	public float period = 1;
	
	private Vector3 _value = Vector3.zero;
	public Vector3 value
	{
		get
		{
			return _value;
		}
			
		set
		{
			this._value = value;
		}
		
	}
	
	public void Reset()
	{
		value = start;
		t = 0;
	}
	
	public void Update()
	{
		if( t < 1 )
		{
			// t is the fraction of the sweep done, and the sweep lasts period beats. With period 2
			// and timePerBeat 0.5 it takes 1 second of deltaTime for t to reach 1, after which
			// Update stops changing value.
			t += Time.deltaTime / (this.period * Metronome.Instance.timePerBeat);
			value = start + ((end - start) * t);
		}
	}
}

[System.Serializable]
public class ToggleAnimVector3: ISimpleAnimVector3
{
	// This object toggles between offValue and onValue every period (specified in beats)

	private bool on = false;
	private float timer = 0;
	
	public Vector3 offValue = Vector3.zero;
	public Vector3 onValue = Vector3.one;
	
	public float period = 1;
	
	private Vector3 _value = Vector3.zero;
	public Vector3 value
	{
		get
		{
			return _value;
		}
			
		set
		{
			this._value = value;
		}
		
	}

	
	public void Reset()
	{
		value = offValue;
		on = false;
		timer = 0;
	}
	
	public void Update()
	{
		float triggerTime = (this.period * Metronome.Instance.timePerBeat);
		
		timer += Time.deltaTime;
		
		// A loop rather than an if, so a long frame flips once per elapsed period: with
		// triggerTime 0.5 and 1.2 seconds accumulated it flips twice and keeps 0.2.
		while( timer > triggerTime )
		{
			timer -= triggerTime;
			
			on = !on;
			
			value = on ? onValue : offValue;
		}
	}
}

[System.Serializable]
public class SimpleAnimVector3
{

	public enum Type
	{
		Speed,
		Toggle,
		SineWave,
		Linear
	}
	
		[SerializeField]
		private Type _type;
	
		[SerializeField]
		private SpeedAnimVector3 speed = new SpeedAnimVector3();
	
		[SerializeField]
		private ToggleAnimVector3 toggle = new ToggleAnimVector3();
	
		[SerializeField]
		private SineWaveAnimVector3 sine = new SineWaveAnimVector3();
	
		[SerializeField]
		private LinearAnimVector3 _linear = new LinearAnimVector3();
	
		public SimpleAnimVector3()
		{
			// A new instance starts on Speed until type is set or the serialized _type is loaded
			// over it.
			this.type = Type.Speed;
		}

				public ISimpleAnimVector3 animValue
				{
						get
						{
								if (this.type == Type.Speed)
										return speed;
								else if (this.type == Type.Toggle)
										return toggle;
								else if (this.type == Type.SineWave)
										return sine;
								else if (this.type == Type.Linear)
										return this.linear;
								
								return null;
						}
				}
	
		public Vector3 value
		{
				get
				{
						return animValue.value;
				}                
		}
	
		public Type type
		{
				get
				{
					return _type;
				}
					
				set
				{
					_type = value;
				}
		}
	
		public void Reset()
		{
				animValue.Reset();
		}
	
		public void Update()
		{
				animValue.Update();
		}
	
		public LinearAnimVector3 linear
		{
				get
				{
						return _linear;
				}
		}
}

// Changes position, rotation, or local scale simply
public class SimpleAnim: MonoBehaviour
{
		public enum Target
		{
				Position,
				Rotation,
				Scale
		}

				public Target target;

				public SimpleAnimVector3 anim = new SimpleAnimVector3();
	
		public Vector3 value
		{
				get
				{
						return anim.value;
				}                
		}
	
		void Start()
		{
				anim.Reset();
		}
	
		void Update()
		{
				// Don't start the timer without a song
				if (Metronome.Instance.timePerBeat < 0.01f || GameManager.Instance.paused)
						return;
		
				// Frames skipped above leave the selected animation's timer untouched, so it
				// resumes where it stopped.
				anim.Update();                
		
				if (target == Target.Position)
						this.transform.position = this.value;
				else if (target == Target.Rotation)
						this.transform.rotation = Quaternion.Euler(this.value);
				else if (target == Target.Scale)
						this.transform.localScale = this.value;
		}

}
