namespace Service.Device
{
    // The order matters: the device test screen indexes its status colours by (int)TestStatus.
    public enum TestStatus
    {
        UNTESTED,
        IGNORE,
        OPTIONAL,
        PASSED,
        FAILED,
        INCOMPLETE,
        /// <summary>
        /// New values go after RUNNING, so the other values keep their colour index.
        /// </summary>
        RUNNING
    }
}
