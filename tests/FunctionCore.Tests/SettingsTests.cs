/*
 * Exercises SettingsClass properties whose values live in the registry, each read back both raw
 * and through the property. Settings are spread over several keys: the language under HKLM, LogGUI
 * under a product subkey of HKCU, and policies under a Policies path. Values are stored as text,
 * as the "True" strings and the parsed date show. Tests that change shared settings restore them
 * in finally.
 */
using System;
using FunctionCore;
using FunctionNative;
using Microsoft.Win32;
using Xunit;

public class SettingsTests
{
    /// <summary>
    /// The key MaxActionPossibleOneTime is read from. The test writes it directly so it can store a
    /// value above the limit.
    /// </summary>
    private static readonly string UserKey = $"HKEY_CURRENT_USER\\Software\\ALRITRA\\{Constants.MajorAssemblyVersion}";

    public SettingsTests()
    {
        Temp.English();
    }

    [Fact]
    public void RegistrySettingsAreWrittenAndReadBack()
    {
        SettingsClass.Language = "fr";
        Assert.Equal("fr", Registry.GetValue($"HKEY_LOCAL_MACHINE\\Software\\ALRITRA\\{Constants.MajorAssemblyVersion}", "LanguageString", null));
        Assert.Equal("fr", SettingsClass.Language);

        SettingsClass.LogGui = true;
        Assert.Equal("True", Registry.GetValue($"HKEY_CURRENT_USER\\Software\\ALRITRA\\ALRITRA SafeErase\\{Constants.MajorAssemblyVersion}", "LogGUI", null));
        SettingsClass.LogGui = false;
        Assert.False(SettingsClass.LogGui);

        SettingsClass.DoNotShowSSDWarningAgain = true;
        // ReadFromRegistry returns the raw string, "True" for a boolean set to true.
        Assert.Equal("True", SettingsClass.ReadFromRegistry("DoNotShowSSDWarningAgain", false));
        Assert.True(SettingsClass.DoNotShowSSDWarningAgain);

        var time = new DateTime(2026, 12, 14, 10, 30, 0);
        SettingsClass.LastExecutionTime = time;
        // The date is stored as text and parses back to the same value, including the minutes.
        Assert.Equal(time, DateTime.Parse(SettingsClass.ReadFromRegistry("LastExecutionTime", false)));
        Assert.Equal(time, SettingsClass.LastExecutionTime);

        SettingsClass.MaxNumberOfFoundUneraserFilesPerDriveSavedInReport = 500;
        Assert.Equal(500, SettingsClass.MaxNumberOfFoundUneraserFilesPerDriveSavedInReport);
    }

    [Fact]
    public void MaxActionsAreCappedAt16()
    {
        Registry.SetValue(UserKey, "MaxActionPossibleOneTime", "20");
        // A stored 20 is reported as 16, the upper limit.
        Assert.Equal(16, SettingsClass.MaxActionPossibleOneTime);
    }

    [Fact]
    public void PolicyMethodIsParsed()
    {
        // The policy path appends ".0" to the major version and ends in a Settings subkey.
        string policies = $"HKEY_CURRENT_USER\\Software\\Policies\\ALRITRA\\{Constants.MajorAssemblyVersion}.0\\Settings";
        Registry.SetValue(policies, "default_security_method", "NoSuchMethod");
        // A name that is not an enum member yields null, while a valid name parses to that member.
        Assert.Null(SettingsClass.Policy_StdSafeEraseMethod);
        Registry.SetValue(policies, "default_security_method", "HighSecurity");
        Assert.Equal(NativeMethods.ESafeEraseMethode.HighSecurity, SettingsClass.Policy_StdSafeEraseMethod);
    }

    [Fact]
    public void ApplicationSettingsAreSavedAndDecideTheAnalysis()
    {
        // ANALYSE_SCAN_ENABLED is part of the result only for an administrator, so the expected
        // value adapts to the account the tests run under.
        var enabled = Helper.UserIsAdministrator ? SettingsClass.AnalyseUnerasedFilesSettingState.ANALYSE_SCAN_ENABLED : 0;
        Assert.True(SettingsClass.EraseMFTRecords && SettingsClass.EraseClusterTips && SettingsClass.EraseFreeSpace);
        // With all three erase options true, ANALYSE_SCAN_IS_SET_TRUE is added to the result.
        Assert.Equal(SettingsClass.AnalyseUnerasedFilesSettingState.ANALYSE_SCAN_IS_SET_TRUE | enabled, SettingsClass.GetAnalyseSettingForUnsafeDeletedFiles());
        try
        {
            SettingsClass.EraseMFTRecords = false;
            SettingsClass.EraseClusterTips = false;
            SettingsClass.EraseFreeSpace = false;
            Assert.False(SettingsClass.EraseMFTRecords || SettingsClass.EraseClusterTips || SettingsClass.EraseFreeSpace);
            // With all three options false, only the administrator-dependent flag remains.
            Assert.Equal(enabled, SettingsClass.GetAnalyseSettingForUnsafeDeletedFiles());
        }
        finally
        {
            // The options are written back to true because they persist beyond this test and the
            // next run expects them set.
            SettingsClass.EraseMFTRecords = true;
            SettingsClass.EraseClusterTips = true;
            SettingsClass.EraseFreeSpace = true;
        }
    }
}
