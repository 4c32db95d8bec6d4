/*
 * Records one attendance punch: who punched, on which device, when, with what transaction code,
 * and when it was downloaded; each setter notifies bindings only on a real change.
 */
using System;
using GalaSoft.MvvmLight;

namespace HandPunchServiceManager.Model
{
    /// <summary>
    /// ObservableObject supplies RaisePropertyChanged, so bound views refresh when a property is
    /// assigned.
    /// </summary>
    public class AttendanceLog : ObservableObject
    {
        private long _ID;
        public long ID
        {
            get => _ID;
            set
            {
                // Returning early on an equal value prevents redundant change notifications and
                // the UI refresh they cause.
                if (_ID == value) return;
                _ID = value;
                // The expression lambda gives the property name without a string literal, so a
                // rename keeps notifications in step.
                RaisePropertyChanged(() => ID);
            }
        }

        private long _DeviceUserId;

        /// <summary>
        /// UserID
        /// </summary>
        public long DeviceUserId
        {
            get => _DeviceUserId;
            set
            {
                if (_DeviceUserId == value) return;
                _DeviceUserId = value;
                RaisePropertyChanged(() => DeviceUserId);
            }
        }

        private DeviceModel _Device;
        public DeviceModel Device
        {
            get => _Device;
            set
            {
                if (_Device == value) return;
                _Device = value;
                RaisePropertyChanged(() => Device);
            }
        }

        private DateTime _AttendanceTime;

        /// <summary>
        /// Attendance Time 
        /// </summary>
        public DateTime AttendanceTime
        {
            get => _AttendanceTime;
            set
            {
                // DateTime equality compares ticks only, so the same instant with a different Kind
                // counts as unchanged.
                if (_AttendanceTime == value) return;
                _AttendanceTime = value;
                RaisePropertyChanged(() => AttendanceTime);
            }
        }

        /// <summary>
        /// Stored as a byte, so transaction codes are limited to 0–255.
        /// </summary>
        private byte _TACode;

        /// <summary>
        /// Transaction Code
        /// </summary>
        public byte TACode
        {
            get => _TACode;
            set
            {
                if (_TACode == value) return;
                _TACode = value;
                RaisePropertyChanged(() => TACode);
            }
        }

        private DateTime _DownloadTime;

        /// <summary>
        /// Download Time 
        /// </summary>
        public DateTime DownloadTime
        {
            get => _DownloadTime;
            set
            {
                if (_DownloadTime == value) return;
                _DownloadTime = value;
                RaisePropertyChanged(() => DownloadTime);
            }
        }
    }
}
