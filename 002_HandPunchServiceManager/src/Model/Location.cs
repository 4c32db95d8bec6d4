/*
 * Models a location for data-bound views. Each observable property raises a change notification
 * only when its value really changes. The IDataErrorInfo indexer checks one field at a time and
 * records that field's error, and Validate later reads those stored errors. Validate therefore
 * reflects only the checks the indexer has run, plus its own non-blank name test. Clone and the
 * CloneLocations extension produce copies that can be edited apart from the originals.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Linq.Expressions;
using GalaSoft.MvvmLight;

namespace HandPunchServiceManager.Model
{
    public class Location : ObservableObject, IDataErrorInfo
    {
        #region Properties
        private bool _Select;

        public bool Select
        {
            get => _Select;
            set
            {
                // The equality guard skips the notification when the value is unchanged, so bound
                // views are not refreshed needlessly.
                if (_Select == value)
                    return;

                _Select = value;
                RaisePropertyChanged(() => Select);
            }
        }

        private int _LocationID;

        public int LocationID
        {
            get => _LocationID;
            set
            {
                if (_LocationID == value)
                    return;

                _LocationID = value;
                RaisePropertyChanged(() => LocationID);
            }
        }

        private string _LocationName;

        public string LocationName
        {
            get => _LocationName;
            set
            {
                if (_LocationName == value)
                    return;

                _LocationName = value;
                RaisePropertyChanged(() => LocationName);
            }
        }

        private string _Province;

        public string Province
        {
            get => _Province;
            set
            {
                if (_Province == value)
                    return;

                _Province = value;
                RaisePropertyChanged(() => Province);
            }
        }

        /// <summary>
        /// Deleted and IsSelectedItem are plain auto-properties and raise no change notifications.
        /// </summary>
        public bool Deleted { get; set; }

        private DateTime _LastModified;

        public DateTime LastModified
        {
            get => _LastModified;
            set
            {
                if (_LastModified == value)
                    return;

                _LastModified = value;
                RaisePropertyChanged(() => LastModified);
            }
        }

        public bool IsSelectedItem { get; set; }
        #endregion Properties

        #region Methods
        /// <summary>
        /// Every value property is copied except Select, so a copy starts unselected; the stored
        /// validation errors are not copied either.
        /// </summary>
        public Location Clone() =>
            new Location
            {
                LocationID = LocationID,
                LocationName = LocationName,
                Province = Province,
                Deleted = Deleted,
                LastModified = LastModified,
                IsSelectedItem = IsSelectedItem
            };

        /// <summary>
        /// Needs a non-blank name and no stored error for either field. The errors are set only
        /// when the indexer runs, so a 101-character name passes here until the indexer has checked
        /// it.
        /// </summary>
        public bool Validate()
            => !string.IsNullOrWhiteSpace(LocationName) && string.IsNullOrWhiteSpace(_ErrorLocationName) && string.IsNullOrWhiteSpace(_ErrorProvince);

        /// <summary>
        /// A location counts as new only when it has no name and its ID is still 0.
        /// </summary>
        public bool IsNew()
            => string.IsNullOrWhiteSpace(LocationName) && LocationID == 0;

        private string _ErrorLocationName;

        private string _ErrorProvince;

        /// <summary>
        /// Returns the message from the most recent indexer call, whichever column that was, or an
        /// empty string if that column passed.
        /// </summary>
        public string Error
        {
            get { return _Error; }
        }

        private string _Error;

        public string this[string columnName]
        {
            get
            {
                var error = string.Empty;
                switch (columnName)
                {
                    case nameof(LocationName):
                        // The name must be 1 to 100 characters long. A whitespace-only name passes
                        // this check but still fails Validate.
                        if ((LocationName == null) || (LocationName.Length < 1) || LocationName?.Length > 100)
                        {
                            error = "Invalid Location Name";
                            _ErrorLocationName = error;
                        }
                        else
                        {
                            _ErrorLocationName = null;
                        }
                        break;
                    case nameof(Province):
                        // A null Province passes, because the null-conditional makes the
                        // comparison false; only lengths over 50 fail.
                        if ((Province?.Length > 50))
                        {
                            error = "Invalid Province";
                            _ErrorProvince = error;
                        }
                        else
                        {
                            _ErrorProvince = null;
                        }
                        break;
                    // Any other column yields no error and resets _Error to empty.
                    default:
                        break;
                }

                _Error = error;
                return error;
            }
        }
        #endregion Methods
    }

    public static class LocationsModelExtension
    {
        public static System.Collections.Generic.IEnumerable<Location> CloneLocations(this System.Collections.Generic.IEnumerable<Location> locations) =>
            locations.Select(d => d.Clone());
    }
}
