/*
 * Counts how often each add-in command was launched or used. Each count is a DWORD under one key
 * of the current user's registry. Increase reads a value, adds one and writes it back.
 */
using Microsoft.Win32;

namespace AddIns.Templates.Statistic
{
    public enum Addin
    {
        RandomSorterShuffle,
        RandomSorterSelectRandomly,
        xlRandomSort_Shuffle,
        xlRandomSort_SelectRandomly
    }

    public enum IncreaseType
    {
        Launch,
        Used
    }

    /// <summary>
    /// Usage counts, one a command and kind, kept in the current user's registry.
    /// </summary>
    public class Statistic
    {
        public const string Key = @"Software\Ixnenex\Statistic";
        private static Statistic instance;

        public static Statistic GetInstance()
        {
            // Created on the first call and returned on every later call.
            return instance ?? (instance = new Statistic());
        }

        public static void Increase(Addin addin, IncreaseType type)
        {
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(Key))
            {
                // The value name joins the two enum member names, so Addin.RandomSorterShuffle
                // with IncreaseType.Launch gives "RandomSorterShuffle.Launch".
                string name = addin + "." + type;
                // A missing value reads as 0, so the first call stores 1 and the next stores 2.
                key.SetValue(name, (int)key.GetValue(name, 0) + 1, RegistryValueKind.DWord);
            }
        }
    }
}
