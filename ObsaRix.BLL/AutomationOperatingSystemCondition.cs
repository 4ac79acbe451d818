/*
 * Decides whether a step's target operating system matches the host: TryGetTarget reads the target
 * from the step's JSON, and IsCurrentSystem compares it with the host version classified by
 * ClassifyWindowsVersion.
 */
using Newtonsoft.Json.Linq;
using ObsaRix.Utils;
using ObsaRixWebsite.Model;

namespace ObsaRix.BLL;

public static class AutomationOperatingSystemCondition
{
    public const string Windows10 = "Windows 10";
    public const string Windows11 = "Windows 11";
    /// <summary>
    /// Windows 11 still reports major version 10, so the build number separates it from Windows 10.
    /// </summary>
    public const int Windows11MinimumBuild = 22000;

    /// <summary>
    /// Succeeds only for a MatchesOperatingSystem step whose trimmed operatingSystem value is one
    /// of the two supported names; any parse failure returns false.
    /// </summary>
    public static bool TryGetTarget(
        ActionStepsModel step,
        out string targetOperatingSystem,
        out string message)
    {
        targetOperatingSystem = string.Empty;
        message = "步骤参数无效。";
        if (step.as_type != Step.MatchesOperatingSystem || string.IsNullOrWhiteSpace(step.as_user_params))
        {
            return false;
        }

        try
        {
            var parameters = JObject.Parse(step.as_user_params);
            targetOperatingSystem = parameters["operatingSystem"]?.ToString()?.Trim() ?? string.Empty;
            return IsSupportedSelection(targetOperatingSystem);
        }
        catch
        {
            targetOperatingSystem = string.Empty;
            return false;
        }
    }

    public static bool IsSupportedSelection(string operatingSystem)
    {
        return operatingSystem is Windows10 or Windows11;
    }

    public static string GetCurrentOperatingSystem()
    {
        if (!OperatingSystem.IsWindows())
        {
            return "Unsupported";
        }

        return ClassifyWindowsVersion(Environment.OSVersion.Version);
    }

    public static string ClassifyWindowsVersion(Version version)
    {
        if (version.Major != 10)
        {
            return "Unsupported";
        }

        return version.Build >= Windows11MinimumBuild ? Windows11 : Windows10;
    }

    /// <summary>
    /// Unsupported targets never match, even when both sides are "Unsupported".
    /// </summary>
    public static bool IsCurrentSystem(string targetOperatingSystem, out string currentOperatingSystem)
    {
        currentOperatingSystem = GetCurrentOperatingSystem();
        return IsSupportedSelection(targetOperatingSystem) &&
               string.Equals(targetOperatingSystem, currentOperatingSystem, StringComparison.Ordinal);
    }
}
