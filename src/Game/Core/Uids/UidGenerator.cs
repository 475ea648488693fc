namespace Game.Core.Uids
{
    /// <summary>
    /// Hands out Uids one above the last; a loaded value greater than the counter moves it past
    /// every mapped number.
    /// </summary>
    public static class UidGenerator
    {
        private static uint _current;
        private static uint _maxLoaded;

        /// <summary>
        /// Starts the counter at the largest value loaded so far (0 when nothing is loaded).
        /// </summary>
        public static void Init()
        {
            _current = _maxLoaded;
        }

        public static Uid Next()
        {
            _current++;
            return (Uid)_current;
        }

        /// <summary>
        /// Uid.Empty means nothing is mapped, and the counter starts over from zero.
        /// </summary>
        public static void UpdateMaxLoadedUid(Uid uid)
        {
            _maxLoaded = (uint)uid;
            if (uid == Uid.Empty)
            {
                _current = 0;
            }
        }

        public static void RewriteUidIfLoadedGreater()
        {
            if (_maxLoaded > _current)
            {
                _current = _maxLoaded;
            }
        }
    }
}
