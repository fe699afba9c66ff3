/*
 * WPF value converters that turn small integer codes and caption strings from bound properties
 * into combo box items, Visibility values, label captions, radio-button checked states and status
 * text. The converters share no state. The XAML chooses a branch by passing a string
 * ConverterParameter, so one code can show some controls and hide others. Most compare the bound
 * value with Equals against int literals, so a match needs a boxed int; a long or a string with
 * the same digits falls through to the default branch. RbtnProxyTypeConverter is the only one
 * whose ConvertBack maps the target value to a source value.
 */
using System;
using System.Collections.Generic;
using System.Windows.Data;
using g2sSysTrayApp.Properties;

namespace g2sSysTrayApp
{
    //protocol items
    public class CmbProtocolItemsConverter : IValueConverter
    {
        /// <summary>
        /// A new list is built on every call, so the combo box gets a fresh items source each time
        /// the bound value changes. The value must be non-null because Equals is called on it.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter,
            System.Globalization.CultureInfo culture)
        {
            //prepare list
            var cbxprot = new List<string>();

            // Example: a source of 1 gives FTP, FTPS (Implicit) and SMB, while 0 or 2 gives only
            // the first two, so SMB is offered only for code 1. The order of the Add calls sets
            // each item's index.
            if (value.Equals(1))
            {
                cbxprot.Add("FTP");
                cbxprot.Add("FTPS (Implicit)");
                cbxprot.Add("Server Message Block (SMB)");
            }
            else
            {
                cbxprot.Add("FTP");
                cbxprot.Add("FTPS (Implicit)");
              }


            return cbxprot;
        }

        /// <summary>
        /// The value is ignored and 0 is always returned.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return 0;
        }
    }

    //Mulitvalued converted for account settings textboxes and labels
    public class AccSetParamsVisiblilityConverter : IMultiValueConverter
        {
            /// <summary>
            /// value[0] is a mode code (the comments mark 0 as LocalSync and 1 as FTPSync) and
            /// value[1] is a second code. The parameter names the control. Checks run top to
            /// bottom, the first match returns, and an unknown parameter gives Collapsed. Branches
            /// that read value[1] need at least two values.
            /// </summary>
            public object Convert(object[] value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
            {
                // The username controls are visible for every value[1] except 2.
                if (parameter.Equals("usernamelbl") || parameter.Equals("usernametxt"))
                {
                    if (value[1].Equals(2))
                        return System.Windows.Visibility.Collapsed;
                    return System.Windows.Visibility.Visible;
                }
                // gbdriveinfobtn and clientsecrettxt share one rule: visible only when value[1] is
                // 3.
                if (parameter.Equals("gbdriveinfobtn"))
                {
                    if (!value[1].Equals(3))
                        return System.Windows.Visibility.Collapsed;
                    return System.Windows.Visibility.Visible;
                }
                if (parameter.Equals("passwordlbl"))
                {
                    if (value[1].Equals(2))
                        return System.Windows.Visibility.Collapsed;
                    return System.Windows.Visibility.Visible;
                }
                // Under code 3 the password label stays visible while this box is collapsed and
                // clientsecrettxt becomes visible. Under code 2 the label and the box are both
                // hidden.
                if (parameter.Equals("passwordpbox"))
                {
                    if (value[1].Equals(2) || value[1].Equals(3))
                        return System.Windows.Visibility.Collapsed;
                    return System.Windows.Visibility.Visible;
                }
                if (parameter.Equals("clientsecrettxt"))
                {
                    if (!value[1].Equals(3))
                        return System.Windows.Visibility.Collapsed;
                    return System.Windows.Visibility.Visible;
                }

                // This branch reads only value[0].
                if (parameter.Equals("chpasswordbtn"))
                {
                    if (value[0].Equals(0)) // LocalSync
                        return System.Windows.Visibility.Visible;
                    return System.Windows.Visibility.Collapsed;
                }
                if (parameter.Equals("ipaddresslbl")
                || parameter.Equals("ipaddresstxt")
                || parameter.Equals("portlbl")
                || parameter.Equals("porttxt"))
                {
                    // The nested if has no else, so any mismatch reaches Collapsed. Example: {1,0}
                    // with "porttxt" gives Visible, while {1,2} or {0,0} gives Collapsed.
                    if (value[0].Equals(1)) //FTPSync
                        if (value[1].Equals(0) || value[1].Equals(1))
                            return System.Windows.Visibility.Visible;
                    return System.Windows.Visibility.Collapsed;
                }
                if (parameter.Equals("remotepathlbl")
                  || parameter.Equals("remotepathtxt"))
                {
                    // The remote path controls are hidden only in mode 0.
                    if (value[0].Equals(0))
                        return System.Windows.Visibility.Collapsed;
                    return System.Windows.Visibility.Visible;
                }
                if (parameter.Equals("fbdbtn"))
                {
                    // fbdbtn follows the inverse of the passwordpbox rule: visible for codes 2 and
                    // 3, hidden otherwise.
                    if (value[1].Equals(2) || value[1].Equals(3))
                        return System.Windows.Visibility.Visible;
                    return System.Windows.Visibility.Collapsed;
                }
                if (parameter.Equals("instancenamelbl")
                     || parameter.Equals("instancecmb"))

                {
                    // The instance controls follow the same rule as chpasswordbtn, visible only
                    // when value[0] is 0.
                    if (value[0].Equals(0))
                        return System.Windows.Visibility.Visible;
                    return System.Windows.Visibility.Collapsed;
                }
                return System.Windows.Visibility.Collapsed;
            }

            public object[] ConvertBack(object value, Type[] targetType, object parameter, System.Globalization.CultureInfo culture)
            {
                // "".Split(null) splits on whitespace and returns a one-element array holding the
                // empty string. The value and target types are not read.
                var o = "";
                return o.Split(null);
            }
        }

    //Content of the labels of the Account Settings Window.
    public class AccSetLblContentConverter : IValueConverter
        {
            /// <summary>
            /// Code 3 swaps the captions to client ID and client secret, matching the visibility
            /// converter that shows clientsecrettxt under the same code. An unknown parameter
            /// returns the literal "nan".
            /// </summary>
            public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
            {
                if (parameter.Equals("usernamelbl"))
                {
                    if (value.Equals(3))
                        return Resources.ClientIDLbl;
                    return Resources.UserNameLbl;
                }

                if (parameter.Equals("passwordlbl"))
                {
                    if (value.Equals(3))
                        return Resources.ClientSecretLbl;
                    return Resources.PasswordLbl;
                }

                return "nan";

            }
            /// <summary>
            /// The value is ignored and 0 is returned.
            /// </summary>
            public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
            {
                return 0;
            }

        }

    //Visibilty of transfer type related parameters in advanced settings.
    public class AdvSettingsVisibilityConverter : IValueConverter
    {
        /// <summary>
        /// The parameter names a setting. The first six settings share one rule: visible for codes
        /// 0 and 1. flags appears only for 2 and autochk only for 3, while btnproxy is hidden only
        /// for 3. An unmatched parameter gives Visible, unlike the Collapsed default in
        /// AccSetParamsVisiblilityConverter. Example: code 3 makes autochk Visible and both
        /// btnproxy and tmode Collapsed.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (parameter.Equals("tmode"))
            {
                if (value.Equals(0) || value.Equals(1))
                    return System.Windows.Visibility.Visible;
                return System.Windows.Visibility.Collapsed;
            }
            if (parameter.Equals("ttype"))
            {
                if (value.Equals(0) || value.Equals(1))
                    return System.Windows.Visibility.Visible;
                return System.Windows.Visibility.Collapsed;
            }
            if (parameter.Equals("qsize"))
            {
                if (value.Equals(0) || value.Equals(1))
                    return System.Windows.Visibility.Visible;
                return System.Windows.Visibility.Collapsed;
            }
            if (parameter.Equals("csize"))
            {
                if (value.Equals(0) || value.Equals(1))
                    return System.Windows.Visibility.Visible;
                return System.Windows.Visibility.Collapsed;
            }
            if (parameter.Equals("threshold"))
            {
                if (value.Equals(0) || value.Equals(1))
                    return System.Windows.Visibility.Visible;
                return System.Windows.Visibility.Collapsed;
            }
            if (parameter.Equals("encoding"))
            {
                if (value.Equals(0) || value.Equals(1))
                    return System.Windows.Visibility.Visible;
                return System.Windows.Visibility.Collapsed;
            }
            if (parameter.Equals("flags"))
            {
                if (value.Equals(2))
                    return System.Windows.Visibility.Visible;
                return System.Windows.Visibility.Collapsed;
            }
            if (parameter.Equals("autochk"))
            {
                if (value.Equals(3))
                    return System.Windows.Visibility.Visible;
                return System.Windows.Visibility.Collapsed;
            }
            if (parameter.Equals("btnproxy"))
            {
                if (value.Equals(3))
                    return System.Windows.Visibility.Collapsed;
                return System.Windows.Visibility.Visible;
            }
            return System.Windows.Visibility.Visible;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return 0;
        }
    }

    public class RbtnProxyTypeConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Each radio button binds the same source string and passes its own parameter, so at
            // most one button matches a given caption. A null source leaves every button
            // unchecked.
            if (value == null)
                return false;
            // Example: if the source equals Socks4RadioButtonLbl, the "socks4" button gets true
            // and the "http" and "socks5" buttons get false.
            if (value.Equals(Resources.HttpRadioButtonLbl) && parameter.Equals("http"))
                return true;
            if (value.Equals(Resources.Socks4RadioButtonLbl) && parameter.Equals("socks4"))
                return true;
            if (value.Equals(Resources.Socks5RadioButtonLbl) && parameter.Equals("socks5"))
                return true;

            return false;
        }

        /// <summary>
        /// ConvertBack runs for the button that was just checked, which writes back its own
        /// caption, and for the one it unchecks, which leaves the source alone.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value.Equals(false))
                return Binding.DoNothing;
            if (parameter.Equals("http"))
                return Resources.HttpRadioButtonLbl;
            if (parameter.Equals("socks4"))
                return Resources.Socks4RadioButtonLbl;
            if (parameter.Equals("socks5"))
                return Resources.Socks5RadioButtonLbl;

            // An unrecognised parameter writes the string "0" into the source. Convert then checks
            // a button only if one of the three captions equals that string.
            return "0";
        }
    }

    public class OperationtoVisibilityConverter : IValueConverter
    {
        /// <summary>
        /// The value is an operation code (the comments mark 0 folder, 1 upload, 2 download, 3
        /// mupload, 4 mdownload). Code 5 is grouped with the upload codes here.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value.Equals(0))    //folderoperation
            {
                if (parameter.Equals("folder") || parameter.Equals("nosync"))   //folder
                    return System.Windows.Visibility.Visible;
                return System.Windows.Visibility.Collapsed;
            }
            if (value.Equals(1) || value.Equals(3) || value.Equals(5))     // upload, mupload
            {
                if (parameter.Equals("upload") || parameter.Equals("nosync"))   //upload
                    return System.Windows.Visibility.Visible;
                return System.Windows.Visibility.Collapsed;
            }
            if (value.Equals(2) || value.Equals(4))      // download, mdownload
            {
                if (parameter.Equals("download") || parameter.Equals("nosync"))   //download
                    return System.Windows.Visibility.Visible;
                return System.Windows.Visibility.Collapsed;
            }

            // "nosync" is visible for every code from 0 to 5, and "sync" only for codes outside
            // that range. Example: code 7 makes "sync" Visible and "nosync" Collapsed.
            if (parameter.Equals("sync"))   //sync
                return System.Windows.Visibility.Visible;

            return System.Windows.Visibility.Collapsed;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return 0;
        }
    }

    public class OperationToDescriptionConverter : IMultiValueConverter
   {
        /// <summary>
        /// value[0] is the operation code and value[1] is fallback text. Code 0 and any unmatched
        /// code return value[1] unchanged. Codes 1 to 7 return a resource message with " ..."
        /// appended. Example: {2, x} gives SyncDownloadUnderwayMsg followed by " ...".
        /// </summary>
        public object Convert(object[] value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value[0].Equals(0))    //none
                return value[1];
            if (value[0].Equals(1))      // upload    
                return  Resources.SyncUploadUnderwayMsg + " ...";
            if (value[0].Equals(2))      // download
                return  Resources.SyncDownloadUnderwayMsg + " ...";
            if (value[0].Equals(3))      // mupload          
                return Resources.MirrorUploadUnderwayMsg + " ...";
            if (value[0].Equals(4))      //mdownload
                return Resources.MirrorDownloadUnderwayMsg + " ...";
            if (value[0].Equals(5))      //process
                return Resources.ProcessEvntFileListMsg + " ...";
            if (value[0].Equals(6))      // CNW
                return  Resources.InitializeCNWDataMsg + " ...";
            if (value[0].Equals(7))      // synch 
                return  Resources.SynchingUnderWayMsg + " ...";

            return value[1];
        }

        public object[] ConvertBack(object value, Type[] targetType, object parameter, System.Globalization.CultureInfo culture)
        {
           // "".Split('|') returns one empty string, and the inputs are not read.
           var o = "";
            return o.Split('|');
        }
    }

    public class ServerTextConverter : IMultiValueConverter
    {
        /// <summary>
        /// Three values are expected. value[2] is returned for code 0 and value[1] for anything
        /// else, passed through as the same object without conversion.
        /// </summary>
        public object Convert(object[] value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value[0].Equals(0)) //GDrive
                return value[2];            
            return value[1];
        }

        public object[] ConvertBack(object value, Type[] targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // The inputs are ignored, and one empty string is returned.
            var o = "";
            return o.Split('|');
        }
    }

    public class DataTransferVisibilityConverter : IMultiValueConverter
    {
        public object Convert(object[] value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // These are casts, not Equals, so value[0] and value[1] must both be boxed ints or the
            // cast throws. Example: {2,3} gives Collapsed, {0,1} gives Collapsed and {2,1} gives
            // Visible.
            var state = (int)value[0];
            if (state.Equals(0) || ((int)value[1]).Equals(3))  //none
                return System.Windows.Visibility.Collapsed;
            return System.Windows.Visibility.Visible;

        }

        public object[] ConvertBack(object value, Type[] targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // The inputs are ignored, and one empty string is returned.
            var o = "";
            return o.Split('|');
        }
    }
}
