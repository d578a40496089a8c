namespace Service.Device
{
    // The name of each value is also its language key.
    public enum CardReadErrorTypes
    {
        /// <summary>
        /// Renaming a value changes the language key looked up for its message.
        /// </summary>
        BadRead
    }
}
