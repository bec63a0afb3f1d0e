/*
 * Holds one local notification entry: its keys, scheduled date, badge number, and a localized
 * message built from a text key with up to two format arguments.
 */
using System;

using Melvezo;

using MT.Model;

namespace MT
{
    public class LocalPush
    {
        #region Properties

        public Int32 Key;

        public DateTime Date;

        public String StrKey;

        public String Arg1;

        public String Arg2;

        public Int32 BadgeNumber;

        #endregion

        public LocalPush()
        {

        }

        /// <summary>
        /// Arg2 is used only when Arg1 is set. For example, Arg1 "3" with the text "{0} left" gives
        /// "3 left".
        /// </summary>
        public string GetLocalizedString()
        {
            var str = I18N.GetText(this.StrKey);
            if (!this.Arg1.IsNullOrEmpty())
            {
                if (!this.Arg2.IsNullOrEmpty())
                    str = String.Format(str, this.Arg1, this.Arg2);
                else
                    str = String.Format(str, this.Arg1);
            }
            return str;
        }
    }
}
