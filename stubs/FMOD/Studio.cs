// Stand-in for FMOD Studio's event instance API (fmodstudio.cs, namespace FMOD.Studio): EventInstance keeps
// what is set on it (playing or not, parameters, volume, 3D attributes); nothing plays.
using System.Collections.Generic;

namespace FMOD.Studio
{
    public enum PLAYBACK_STATE
    {
        PLAYING,
        STOPPED
    }

    public enum STOP_MODE
    {
        ALLOWFADEOUT
    }

    /// <summary>A handle: default(EventInstance) and a released one are not valid.</summary>
    public struct EventInstance
    {
        private State _state;

        internal EventInstance(string path)
        {
            _state = new State { Path = path };
        }

        /// <summary>Stand-in: the event path the instance was made from.</summary>
        public string Path => _state?.Path;

        public bool isValid() => _state != null && !_state.Released;

        public RESULT start() => Do(s => s.Playback = PLAYBACK_STATE.PLAYING);

        /// <summary>
        /// mode is ignored and the state turns STOPPED at once, with no STOPPING state while fading
        /// out as in FMOD.
        /// </summary>
        public RESULT stop(STOP_MODE mode) => Do(s => s.Playback = PLAYBACK_STATE.STOPPED);

        /// <summary>
        /// The instance turns invalid at once; FMOD keeps a playing instance valid until it stops.
        /// </summary>
        public RESULT release() => Do(s => s.Released = true);

        public RESULT getPlaybackState(out PLAYBACK_STATE state)
        {
            state = isValid() ? _state.Playback : PLAYBACK_STATE.STOPPED;
            return Result;
        }

        /// <summary>
        /// Any name is accepted here; FMOD gives ERR_EVENT_NOTFOUND for a parameter the event does
        /// not have.
        /// </summary>
        public RESULT setParameterByName(string name, float value, bool ignoreseekspeed = false) => Do(s => s.Parameters[name] = value);

        public RESULT getParameterByName(string name, out float value) => getParameterByName(name, out value, out _);

        public RESULT getParameterByName(string name, out float value, out float finalvalue)
        {
            value = 0f;
            if (isValid() && _state.Parameters.TryGetValue(name, out value))
            {
                finalvalue = value;
                return RESULT.OK;
            }
            finalvalue = value;
            return isValid() ? RESULT.ERR_EVENT_NOTFOUND : RESULT.ERR_INVALID_HANDLE;
        }

        public RESULT set3DAttributes(ATTRIBUTES_3D attributes) => Do(s => s.Attributes = attributes);

        private RESULT Result => isValid() ? RESULT.OK : RESULT.ERR_INVALID_HANDLE;

        private RESULT Do(System.Action<State> action)
        {
            if (!isValid())
            {
                return RESULT.ERR_INVALID_HANDLE;
            }
            action(_state);
            return RESULT.OK;
        }

        private sealed class State
        {
            public string Path;
            public bool Released;
            public PLAYBACK_STATE Playback = PLAYBACK_STATE.STOPPED;
            public ATTRIBUTES_3D Attributes;
            public readonly Dictionary<string, float> Parameters = new Dictionary<string, float>();
        }
    }
}
