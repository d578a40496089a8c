using System;
using System.Collections.Generic;
using System.Linq;
using Service.Language;

namespace Service.Device
{
    // The tests of one device on the device test screen. Its colours (OnlineColor, StatusColor, StatusColors) are WPF
    // brushes and are added by the UI.
    public class DeviceTest
    {
        private readonly ILanguageService languageService;

        public string DeviceName { get; }
        public Type DeviceType { get; }
        public List<Test> Tests { get; set; }
        public TestStatus Status { get; set; }
        public bool Online { get; set; }

        public string State
        {
            get
            {
                // Shows the localised text, or the key itself when there is no language service or
                // it gives null.
                var key = Online ? "ONLINE" : "OFFLINE";
                return languageService?.GetValue(key) ?? key;
            }
        }

        /// <summary>
        /// For a row not tied to a device type; DeviceType stays null.
        /// </summary>
        public DeviceTest(string deviceName, ILanguageService languageService) : this(null, deviceName, languageService)
        {
        }

        public DeviceTest(Type deviceType, string deviceName, ILanguageService languageService)
        {
            DeviceType = deviceType;
            DeviceName = deviceName;
            this.languageService = languageService;
        }

        // Back to untested, but a device that is not installed (IGNORE) stays ignored and an optional test stays optional.
        public void Reset()
        {
            // Tests may be null; the device status is still reset.
            Tests?.ForEach(x => x.Reset());
            if (Status != TestStatus.IGNORE)
            {
                Status = TestStatus.UNTESTED;
            }
        }

        public void UpdateTest(Test test, TestStatus status)
        {
            test.Status = status;
            test.Tested = true;
            // The test result is recorded even on an ignored device, but the device stays IGNORE.
            if (Status == TestStatus.IGNORE)
            {
                return;
            }

            // One failure fails the device even when every required test passed; a failing
            // optional test counts too.
            if (Tests.Any(x => x.Status == TestStatus.FAILED))
            {
                Status = TestStatus.FAILED;
            }
            else if (Tests.Where(x => x.Required).All(x => x.Status == TestStatus.PASSED))
            {
                Status = TestStatus.PASSED;
            }
            else
            {
                // Some required test is untested, running or incomplete.
                Status = TestStatus.INCOMPLETE;
            }
        }

        public void UpdateTest(Test test, TestStatus status, bool online)
        {
            Online = online;
            UpdateTest(test, status);
        }
    }
}
