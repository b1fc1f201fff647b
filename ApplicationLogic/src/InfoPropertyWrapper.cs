/*
 * Exposes user, customer and app details as read-only properties grouped by Category attributes,
 * the grouping that property grids use. The values are fixed at construction.
 */
using System.ComponentModel;
using NordaRa.Settings;

namespace ApplicationLogic
{
    public class InfoPropertyWrapper
    {
        #region User

        private string _userName;
        private string _userRole;

        [Category("User")]
        public string UserName
        {
            get { return _userName; }
        }

        [Category("User")]
        public string UserRole
        {
            get { return _userRole; }
        }

        #endregion

        #region Customer

        private string _customerName;

        [Category("Customer")]
        public string CustomerName
        {
            get { return _customerName; }
        }

        #endregion

        #region App

        private string _appNameVersion;

        [Category("App")]
        public string AppNameVersion
        {
            get { return _appNameVersion; }
        }

        #endregion

        /// <summary>
        /// Arguments are stored as given, without null checks, and no setter can change them
        /// afterward.
        /// </summary>
        public InfoPropertyWrapper(string userName, string userRole, string customerName, string appNameVer)
        {
            _userName = userName;
            _userRole = userRole;
            _customerName = customerName;
            _appNameVersion = appNameVer;
        }
    }
}
