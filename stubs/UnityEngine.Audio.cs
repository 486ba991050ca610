// Stand-in for the Unity engine's UnityEngine.Audio namespace: a mixer that keeps the exposed
// parameter values it is given (there is no sound device to send them to).
using System.Collections.Generic;

namespace UnityEngine.Audio
{
    public class AudioMixer : Object
    {
        readonly Dictionary<string, float> _parameters = new Dictionary<string, float>();

        public bool SetFloat(string name, float value)
        {
            _parameters[name] = value;
            return true;
        }
    }
}
