namespace Service.Middleware
{
    // The kiosk model reported to the back office: MODEL19 for the smaller screen, MODEL16 otherwise (IocContainer).
    public enum MiddlewareVersion
    {
        /// <summary>
        /// The member name is sent as the model text, so renaming one changes what the back office
        /// receives.
        /// </summary>
        MODEL16,
        MODEL19
    }
}
