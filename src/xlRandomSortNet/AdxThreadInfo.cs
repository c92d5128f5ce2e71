/*
 * Wraps a COM licensing object that is created in the constructor. It exposes the object's
 * activation, registration and trial-day values, falling back to false or 0 when creation failed.
 * It also builds About and trial dialogs from a RegistratorInfo that carries a support mailto link
 * made from the assembly version and the Excel and OS environment. Construct the instance first,
 * then use the properties and dialogs, and dispose it last so that Method3 runs and the COM
 * reference is released.
 */
using System;
using System.Globalization;
using System.Reflection;
using System.Windows.Forms;
using System.Runtime.InteropServices;

using Microsoft.Office.Core;

using AddinExpress.AddIns.Templates;
using AddinExpress.AddIns.Common.XL;
using AddinExpress.AddIns.Common.Windows;

namespace AddinExpress.AddIns.xlRandomSortNet
{
	internal class AdxThreadInfo : IDisposable
	{
		/// <summary>
		/// Null when the COM class could not be created, so every member checks it before use.
		/// </summary>
		private AdxRGSThread.RGSThreadClass appObject;
		internal AdxRGSThread.RGSThreadClass AppObject
		{
			get { return this.appObject; }
		}

		internal bool ActivatedVersion
		{
			// Reads Property4 from the COM object, or returns false when there is no object.
			get { return this.appObject != null ? this.appObject.Property4 : false; }
		}
		
		internal bool RegisteredVersion
		{
			get { return this.appObject != null ? this.appObject.Property3 : false; }
		}
		
		internal int TrialDays
		{
			// Returns 0 instead of Property7 when the COM object is missing.
			get { return this.appObject != null ? this.appObject.Property7 : 0; }
		}
		
		internal AdxThreadInfo()
		{
			// An exception from creating the COM object is caught and shown as an error box,
			// leaving appObject null so the instance still works with default values.
			try
			{
				this.appObject = new AdxRGSThread.RGSThreadClass();
			}
			catch
			{
                MessageBox.Show(Consts.msgAdxThreadError, "Random Sorter for Microsoft Excel", MessageBoxButtons.OK, MessageBoxIcon.Error);
				this.appObject = null;
			}
			// Method1 is called only on a successfully created object, with a fixed product path
			// and code.
			if(this.appObject != null)
				this.appObject.Method1("Add-in Express\\Random Sorter for Excel", "ERNS2");
		}

		/// <summary>
		/// This is an explicit implementation, so callers need a cast or a using block. Method3 is
		/// called before ReleaseComObject because the wrapper cannot be used once its reference
		/// count reaches zero.
		/// </summary>
		void IDisposable.Dispose()
		{
			if(this.appObject != null)
			{
				this.appObject.Method3();
				Marshal.ReleaseComObject(this.appObject);
			}
		}

        internal string GenerateSupportMail()
        {
            string subTitle = string.Empty;
            // Because subTitle is empty, its Length is 0 and the second literal is always chosen.
            string appName = subTitle.Length > 0
                ? "Random Sorter for Microsoft Excel (" + subTitle + ")"
                : "Contoso Random Sorter for Microsoft Excel";
            string mailToStr = string.Empty;
            Assembly a = Assembly.GetExecutingAssembly();
            string ver = a.GetName().Version.ToString();
            bool activated = this.ActivatedVersion;
            // RegSuffixes is indexed by the activation flag. When appObject is null the flag is
            // false, so the false entry is appended.
            string fullVersion = ver + Consts.RegSuffixes[activated];

            string subject = string.Format("{0} version {1}/{2}",
                appName,
                fullVersion,
                adxExcelUtils.Application.ProductVersion);

            // The body covers app and version, the Excel product, bitness, version and service
            // pack, and "MUI Pack " when the install and UI language IDs differ. It ends with the
            // Excel culture, the OS version and the user-default locale name.
            string body = string.Format("{0} ({1})\n{2}{3} ({4}) {5}, {6}Locale - {7}\n{8}, User locale - {9}",
                appName,
                fullVersion,
                adxExcelUtils.Application.ProductName,
                adxExcelUtils.Application.Is64bit ? " 64-bit" : string.Empty,
                adxExcelUtils.Application.ProductVersion,
                adxExcelUtils.Application.ProductServicePack,
                adxExcelUtils.Application.excelApp.LanguageSettings.get_LanguageID(MsoAppLanguageID.msoLanguageIDInstall) !=
                    adxExcelUtils.Application.excelApp.LanguageSettings.get_LanguageID(MsoAppLanguageID.msoLanguageIDUI) ? "MUI Pack " : string.Empty,
                adxExcelUtils.Application.excelCulture.EnglishName,
                Environment.OSVersion.VersionString,
                new CultureInfo(WinAPI.GetUserDefaultLCID()).EnglishName);

            // Subject and body are escaped with Uri.EscapeUriString before being placed into the
            // mailto query.
            mailToStr = string.Format("mailto:{0}?subject={1}&body={2}",
                "support@contoso.example",
                Uri.EscapeUriString(subject),
                Uri.EscapeUriString(body));

            return mailToStr;
        }

        /// <summary>
        /// Fills RegistratorInfo with the executing assembly version, the help file and the
        /// licensing object, then shows aboutForm modally with no owner.
        /// </summary>
        internal System.Windows.Forms.DialogResult ShowAboutForm(bool firstStartCl)
        {
            Assembly a = Assembly.GetExecutingAssembly();
            string ver = a.GetName().Version.ToString();
            RegistratorInfo registratorInfo = new RegistratorInfo(
                "Contoso Random Sorter for Microsoft Excel",
                GenerateSupportMail(),
                "http://www.contoso.example/excel-random-sorting/index.php",
                "http://www.contoso.example/purchase/index.php?r1=purchase&r2=rns&r3=about",
                ver,
                Consts.HelpFilename,
                this.appObject,
                null);

            aboutForm af = new aboutForm(registratorInfo);
            // ShowDialog blocks until the form closes. A form shown modally is not disposed on
            // close, so it is disposed here.
            DialogResult dr = af.ShowDialog();
            if (af != null)
            {
                af.Dispose();
                af = null;
            }

            return dr;
        }

        /// <summary>
        /// Works like the other overload but passes centerInControl as the owner, with CenterParent
        /// positioning on that owner.
        /// </summary>
        internal System.Windows.Forms.DialogResult ShowAboutForm(Control centerInControl)
        {
            Assembly a = Assembly.GetExecutingAssembly();
            string ver = a.GetName().Version.ToString();
            RegistratorInfo registratorInfo = new RegistratorInfo(
                "Contoso Random Sorter for Microsoft Excel",
                GenerateSupportMail(),
                "http://www.contoso.example/excel-random-sorting/index.php",
                "http://www.contoso.example/purchase/index.php?r1=purchase&r2=rns&r3=about",
                ver,
                Consts.HelpFilename,
                this.appObject,
                null);

            aboutForm af = new aboutForm(registratorInfo);
            af.StartPosition = FormStartPosition.CenterParent;
            DialogResult dr = af.ShowDialog(centerInControl);
            if (af != null)
            {
                af.Dispose();
                af = null;
            }
            return dr;
        }

        /// <summary>
        /// Passes Consts.ProductUninstallCode where the About dialogs pass the assembly version,
        /// then shows trialForm modally, disposes it and returns its result.
        /// </summary>
        internal System.Windows.Forms.DialogResult ShowTrialForm()
        {
            RegistratorInfo registratorInfo = new RegistratorInfo(
                "Contoso Random Sorter for Microsoft Excel",
                GenerateSupportMail(),
                "http://www.contoso.example/excel-random-sorting/index.php",
                "http://www.contoso.example/purchase/index.php?r1=purchase&r2=rns&r3=about",
                Consts.ProductUninstallCode,
                Consts.HelpFilename,
                this.appObject,
                null);
            trialForm tf = new trialForm(registratorInfo);
            DialogResult dr = tf.ShowDialog();
            if (tf != null)
            {
                tf.Dispose();
                tf = null;
            }
            return dr;
        }
    }
}
