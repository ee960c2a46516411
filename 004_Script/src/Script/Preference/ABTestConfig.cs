/*
 * Keeps a user's A/B test group and the test version it was drawn for, and stores both as a
 * comma-separated string. The string constructor reads back what ToString writes, so the pair
 * survives a save and load. AssignTesterType is then called with the current RuntimeTestConfig and
 * draws a new group only when none is set or the config's version is newer.
 */
using Zenject;

namespace Script.Preference
{
    public class ABTestConfig
    {
        public TesterTypeT TesterType => _testerType;
        private Version_Date _lastAssignedVersion;
        private TesterTypeT _testerType = TesterTypeT.TBD;

        public ABTestConfig()
        {
            _lastAssignedVersion = new Version_Date();
        }

        public ABTestConfig(string contents) : this()
        {
            if (string.IsNullOrEmpty(contents)) return;
            string[] values = contents.Split(',');
            // Enum.Parse throws on a name that is not a TesterTypeT member, so the stored first
            // field must be A, B, Default or TBD.
            if (values.Length >= 1) _testerType = (TesterTypeT)System.Enum.Parse(typeof(TesterTypeT), values[0]);
            if (values.Length >= 2) _lastAssignedVersion = new Version_Date(values[1]);
        }

        public override string ToString()
        {
            return $"{TesterType.ToString()},{_lastAssignedVersion.ToString()}";
        }

        public void AssignTesterType(RuntimeTestConfig testConfig)
        {
            Version_Date testConfigVersionDate = new Version_Date(testConfig.abTest_VersionDate_Str);

            if (TesterType == TesterTypeT.TBD || _lastAssignedVersion.CompareTo(testConfigVersionDate) < 0)
            {
                // ChangeRatio keeps an existing A or B tester; Default and TBD testers are drawn
                // again.
                if (testConfig.abTest_OverwriteMethod == RuntimeTestConfig.ABTestOverwriteMethodT.ChangeRatio
                    && (TesterType == TesterTypeT.A || TesterType == TesterTypeT.B))
                {
                    return;
                }

                // The int overload of Random.Range excludes its maximum, so ranNum is 0 to 98.
                // With ratio A 0.3 and ratio B 0.2, values 0-29 give A, 30-49 give B, and 50-98
                // give Default.
                int ranNum = UnityEngine.Random.Range(0, 99);
                if (ranNum < testConfig.abTest_ratio_A * 100f)
                {
                    _testerType = TesterTypeT.A;
                }
                else if (ranNum < (testConfig.abTest_ratio_A + testConfig.abTest_ratio_B) * 100f)
                {
                    _testerType = TesterTypeT.B;
                }
                else
                {
                    _testerType = TesterTypeT.Default;
                }

                // Recording the version means a later call with the same config version leaves the
                // group alone.
                _lastAssignedVersion = testConfigVersionDate;
            }
        }

        public enum TesterTypeT
        {
            A,
            B,
            Default,
            TBD
        }
    }
}
