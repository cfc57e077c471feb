/*
 * Tracks one timed effect on a building in frame counts. Activate stores the start frame, and
 * IsActive with updateIfNeeded clears the flag once more than durationInFrames frames have passed.
 * The constructor sets the duration from the type, and SetDuration can overwrite it before a later
 * activation.
 */
using UnityEngine;
using System;

namespace SOLNOZO.Model
{
	public class BuildingEffect 
	{
	    /// <summary>
	    /// Serves as an effectively unlimited duration for types other than PoisonCloud and
	    /// ReflectionBlink.
	    /// </summary>
	    private const int infinite = Int32.MaxValue;

	    private BuildingEffectType type;

	    private bool active;
		
		private long timestampInFrames;		
		private long durationInFrames;
		
		
		public BuildingEffect(BuildingEffectType type)
		{			
		    this.type = type;

		    active = false;

		    Initialize();
		}


	    private void Initialize()
	    {
	        switch (type) {
                case BuildingEffectType.PoisonCloud:
	                durationInFrames = WorldStats.FRAME_NUMBER_FOR_3000MS;
	                break;

	            case BuildingEffectType.ReflectionBlink:
	                durationInFrames = WorldStats.FRAME_NUMBER_FOR_500MS;
	                break;

	            default:
	                durationInFrames = infinite;
	                break;    
	        }
	    }


	    /// <summary>
	    /// A running effect is restarted only when forced; otherwise this returns false and keeps
	    /// the old start frame.
	    /// </summary>
	    public bool Activate(long currentFrameNumber, bool forceActivation = false)
	    {
	        if (!IsActive(currentFrameNumber, true) || forceActivation) {
	            timestampInFrames = currentFrameNumber;
	            active            = true;

	            return true;
	        }

	        return false;
	    }
	    
	    public void Deactivate()
	    {
	        active = false;
	    }
	    
	    public bool IsActive(long currentFrameNumber, bool updateIfNeeded)
	    {
	        if (active) {
	            // An effect started at frame 100 with duration 30 is still active at 130 and turns
	            // off when checked at 131.
	            if (updateIfNeeded && (currentFrameNumber - timestampInFrames > durationInFrames)) {
	                active = false;
	            }
	        }
	        
	        return active;
	    }

        public bool IsActive()
	    {
	        return active;
	    }

        // Чтобы избежать чит-кодов, указывать длительность в конфиге задается в миллисекундах, а в классе в кадрах. 
        public void SetDuration(long durationInFrames)
        {
            this.durationInFrames = durationInFrames;
        }
    
        public long TimestampInFrames
	    {
	        get { return timestampInFrames; }
	        set { timestampInFrames = value; }
	    }
    }
}
