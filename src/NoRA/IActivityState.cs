namespace NoRA
{
    public interface IActivityState
    {
        /// <summary>
        /// Lets services check whether the activity is in the foreground before acting.
        /// </summary>
        bool ActivityHasFocus { get; }

        /// <summary>
        /// Closes the activity; the Android activity brings it along.
        /// </summary>
        void Finish();
    }
}
