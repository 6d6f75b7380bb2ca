/*
 * Checks that SparkLicense.FromCode turns the demo unit's code into its ignition types and feature
 * flags, and that a code of another format, a zero code or a string that is no licence come back
 * with an Error set.
 */
using TalmeLia.Licensing;
using TalmeLia.Models;

namespace TalmeLia.Tests;

public class LicenceTests
{
    [Fact]
    public void DemoUnitCodeGivesItsFeatures()
    {
        var licence = SparkLicense.FromCode(2776);
        Assert.Null(licence.Error);
        Assert.Equal(new[] { IgnitionType.TCI, IgnitionType.CDI }, licence.SupportedIgnitionTypes);
        Assert.True(licence.SupportsLogging);
        Assert.False(licence.SupportsQuickShift);
        Assert.True(licence.SupportsSignalRpmTest);
    }

    [Fact]
    public void CodeWithAnotherFormatOrNoCodeIsAnError()
    {
        Assert.IsType<LicenseException>(SparkLicense.FromCode(2777).Error);
        // Assert.IsType checks the exact type, so a zero code must not come back as the plain
        // LicenseException that 2777 gives.
        Assert.IsType<LicenseMissingException>(SparkLicense.FromCode(0).Error);
    }

    [Fact]
    public void StringThatIsNoLicenceIsAnError()
    {
        Assert.NotNull(SparkLicense.FromString(new ElreToDemoDevice(), "not a licence").Error);
    }
}
