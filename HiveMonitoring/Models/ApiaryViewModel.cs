/*
 * Wraps an apiary data object so a UI can bind to it. Each setter writes straight into the wrapped
 * object and raises PropertyChanged only when the value actually differs. No values are kept here,
 * and all reads come from the wrapped object, so changes made to it directly show up but are not
 * announced. Position, Lat and Lng read and write the same two stored coordinates.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using HiveMonitoring.Extensions;
using HiveServer.Client.Dtos;
using Xamarin.Forms.Maps;
namespace HiveMonitoring.Models
{
    /// <summary>
    /// Klass som wrappar en Apiary DTO och ger funktionalitet för att uppdatera listbinding osv.
    /// </summary>
    public class ApiaryViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// The constructor reads from dto at once, so dto must not be null. If the stored UniqueId
        /// is null or empty, a new id is generated and written back into the wrapped object.
        /// </summary>
        public ApiaryViewModel(ApiaryDto dto)
        {
            ApiaryDto = dto;
            
            if (string.IsNullOrEmpty(ApiaryDto.UniqueId))
            {
                ApiaryDto.UniqueId = StringExtensions.CreateUniqueId();
            }
        }

        public ApiaryDto ApiaryDto { get; }

        public string ApiaryName
        {
            get => ApiaryDto.ApiaryName;
            set
            {
                if (string.Equals(ApiaryName, value, StringComparison.Ordinal))
                {
                    return;
                }

                ApiaryDto.ApiaryName = value;
                OnPropertyChanged();
            }
        }

        public string UniqueId
        {
            get => ApiaryDto.UniqueId;
            set
            {
                if (string.Equals(UniqueId, value, StringComparison.Ordinal))
                {
                    return;
                }

                ApiaryDto.UniqueId = value;
                OnPropertyChanged();
            }
        }

        public string Address
        {
            get => ApiaryDto.Address;
            set
            {
                if (string.Equals(Address, value, StringComparison.Ordinal))
                {
                    return;
                }

                ApiaryDto.Address = value;
                OnPropertyChanged();
            }
        }

        public Position? Position
        {
            // A position exists only when both coordinates are stored. If either is missing, the
            // getter returns null: for example, Lat 59.3 with Lng null gives no position.
            get =>
                ApiaryDto.Lat.HasValue && ApiaryDto.Lng.HasValue ?
                    new Position(ApiaryDto.Lat.Value, ApiaryDto.Lng.Value) : default(Position?);
            set
            {
                // Nullable equality treats two nulls as equal, so clearing a position that is
                // already missing raises no events.
                if (Position == value)
                {
                    return;
                }

                // Assigning null clears both coordinates. Lat and Lng are announced here because
                // their getters read these same fields, while their own setters announce only
                // their own names.
                ApiaryDto.Lat = value?.Latitude;
                ApiaryDto.Lng = value?.Longitude;
                OnPropertyChanged(nameof(Lat));
                OnPropertyChanged(nameof(Lng));
                OnPropertyChanged();
            }
        }

        public double? Lat
        {
            get => ApiaryDto.Lat;
            set
            {
                if (Lat == value)
                {
                    return;
                }

                ApiaryDto.Lat = value;
                OnPropertyChanged();
            }
        }

        public double? Lng
        {
            get => ApiaryDto.Lng;
            set
            {
                if (Lng == value)
                {
                    return;
                }

                ApiaryDto.Lng = value;
                OnPropertyChanged();
            }
        }

        public byte[] Image
        {
            get => ApiaryDto.Image;
            set
            {
                // Equals on arrays compares references. A new array with identical bytes still
                // raises the event, and changing the current array in place raises nothing.
                if (Equals(Image, value))
                {
                    return;
                }

                ApiaryDto.Image = value;
                OnPropertyChanged();
            }
        }

        public string Notes
        {
            get => ApiaryDto.Notes;
            set
            {
                if (string.Equals(Notes, value, StringComparison.Ordinal))
                {
                    return;
                }

                ApiaryDto.Notes = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Passes the wrapped array through, with no change notification.
        /// </summary>
        public ApiaryHiveDto[] ApiaryHives => ApiaryDto.ApiaryHives;

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// CallerMemberName supplies the calling property's name, so setters call this with no
        /// argument.
        /// </summary>
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
