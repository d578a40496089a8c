namespace Service.Device
{
    // One check of a device on the device test screen.
    public class Test
    {
        /// <summary>
        /// Kept so Reset can restore the starting status, and so Required still knows a test was
        /// OPTIONAL after its status changes.
        /// </summary>
        private readonly TestStatus initialStatus;

        public string Description { get; }
        public object TestParameter { get; }
        public TestStatus Status { get; set; }
        public string Result { get; set; }
        /// <summary>
        /// Set only by DeviceTest.UpdateTest and cleared by Reset.
        /// </summary>
        public bool Tested { get; internal set; }

        // An OPTIONAL test is not needed for its device to pass.
        internal bool Required => initialStatus != TestStatus.OPTIONAL;

        public Test(string description, object testParameter, TestStatus status)
        {
            Description = description;
            TestParameter = testParameter;
            Status = status;
            initialStatus = status;
        }

        internal void Reset()
        {
            Status = initialStatus;
            Result = null;
            Tested = false;
        }
    }
}
