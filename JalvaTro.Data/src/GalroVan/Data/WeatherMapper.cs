/*
 * Moves weather records for a day between the server response, the WeatherHeader domain object
 * with its WeatherEntry rows, the offline storage model, and the create and update request bodies.
 * Each Map overload fills a target the caller supplies and returns it, always replacing the entry
 * collection with a new one, so a null source list gives an empty collection, not null. Where the
 * target entry has a WeatherHeaderId, it is set from the header's own id, which keeps the children
 * linked to their parent. Nullable server values are filled with defaults, while the offline path
 * copies values as stored.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JalvaTro.Data;
using JalvaTro.Data.Models.Day.Weather;

namespace GalroVan.Data
{
    #region snippet_WeatherMapper
    public class WeatherMapper
    {
        /// <summary>
        /// Id and DayId are unwrapped with .Value, so a response header without them throws
        /// InvalidOperationException. Section is passed in because the response carries only
        /// SectionId. EditState is not set here.
        /// </summary>
        public static WeatherHeader Map(WeatherHeader target, WeatherHeaderResponseModel source, Section section)
        {
            target.Id = source.Id.Value;
            target.DayId = source.DayId.Value;
            target.Section = section;
            target.SectionId = source.SectionId;
            target.Description = source.Description;
            target.Date = source.Date;
            target.IsAuthor = source.IsAuthor;
            target.CanChange = source.CanChange;

            target.WeatherEntries = new List<WeatherEntry>();

            if (source.WeatherEntries != null)
            {
                foreach (var weatherEntry in source.WeatherEntries)
                {
                    // A null TemperatureFromSensor becomes false, and null UpdatedAt or CreatedAt
                    // become DateTime.MinValue via GetValueOrDefault, so the domain entry receives
                    // plain values.
                    target.WeatherEntries.Add(new WeatherEntry
                    {
                        Id = weatherEntry.Id,
                        WeatherHeaderId = source.Id.Value,
                        Time = weatherEntry.Time,
                        Temperature = weatherEntry.Temperature,
                        Humidity = weatherEntry.Humidity,
                        WindSpeed = weatherEntry.WindSpeed,
                        WindBearing = weatherEntry.WindBearing,
                        Precipitation = weatherEntry.Precipitation,
                        Type = weatherEntry.Type,
                        TemperatureReadOnly = weatherEntry.TemperatureReadOnly,
                        TemperatureFromSensor = weatherEntry.TemperatureFromSensor ?? false,
                        UpdatedAt = weatherEntry.UpdatedAt.GetValueOrDefault(),
                        CreatedAt = weatherEntry.CreatedAt.GetValueOrDefault(),
                        HoursAfterLegalDeadline = weatherEntry.HoursAfterLegalDeadline,
                    });
                }
            }

            return target;
        }

        /// <summary>
        /// Rebuilds a header from offline storage. IsAuthor and EditState are restored but
        /// CanChange is not. Entries are sorted by Time ascending, so rows stored as 14:00 then
        /// 08:00 come back as 08:00 then 14:00.
        /// </summary>
        public static WeatherHeader Map(WeatherHeader target, WeatherHeaderOfflineModel source, Section section)
        {
            target.Id = source.Id;
            target.DayId = source.DayId;
            target.Section = section;
            target.SectionId = source.SectionId;
            target.Description = source.Description;
            target.Date = source.Date;
            target.IsAuthor = source.IsAuthor;
            target.EditState = source.EditState;

            target.WeatherEntries = new List<WeatherEntry>();

            if (source.WeatherEntries != null)
            {
                foreach (var weatherEntry in source.WeatherEntries.OrderBy(o => o.Time))
                {
                    // Unlike the response path, the flag and timestamps are assigned directly,
                    // with no defaults.
                    target.WeatherEntries.Add(new WeatherEntry
                    {
                        Id = weatherEntry.Id,
                        WeatherHeaderId = source.Id,
                        Time = weatherEntry.Time,
                        Temperature = weatherEntry.Temperature,
                        Humidity = weatherEntry.Humidity,
                        WindSpeed = weatherEntry.WindSpeed,
                        WindBearing = weatherEntry.WindBearing,
                        Precipitation = weatherEntry.Precipitation,
                        Type = weatherEntry.Type,
                        TemperatureReadOnly = weatherEntry.TemperatureReadOnly,
                        TemperatureFromSensor = weatherEntry.TemperatureFromSensor,
                        UpdatedAt = weatherEntry.UpdatedAt,
                        CreatedAt = weatherEntry.CreatedAt,
                        HoursAfterLegalDeadline = weatherEntry.HoursAfterLegalDeadline,
                    });
                }
            }

            return target;
        }

        /// <summary>
        /// Create body: only Description and the measurements are sent, with no ids. Type.Value
        /// throws if any entry has no weather type, so every entry needs a type before this is
        /// called.
        /// </summary>
        public static PostCreateWeatherRequestModel Map(PostCreateWeatherRequestModel target, WeatherHeader source)
        {
            target.Description = source.Description;

            var entries = new List<CreateWeatherEntryRequestModel>();

            if (source.WeatherEntries != null)
            {
                foreach (var weatherEntry in source.WeatherEntries)
                {
                    entries.Add(new CreateWeatherEntryRequestModel
                    {
                        Time = weatherEntry.Time,
                        Temperature = weatherEntry.Temperature,
                        Humidity = weatherEntry.Humidity,
                        WindSpeed = weatherEntry.WindSpeed,
                        WindBearing = weatherEntry.WindBearing,
                        Precipitation = weatherEntry.Precipitation,
                        Type = weatherEntry.Type.Value,
                        TemperatureFromSensor = weatherEntry.TemperatureFromSensor,
                    });
                }
            }

            // A null source list still produces an empty array rather than null.
            target.WeatherEntries = entries.ToArray();

            return target;
        }

        /// <summary>
        /// Same as the create body, except that each entry also carries its Id; the header's own id
        /// is not written.
        /// </summary>
        public static PutUpdateWeatherRequestModel Map(PutUpdateWeatherRequestModel target, WeatherHeader source)
        {
            target.Description = source.Description;

            var entries = new List<UpdateWeatherEntryRequestModel>();

            if (source.WeatherEntries != null)
            {
                foreach (var weatherEntry in source.WeatherEntries)
                {
                    entries.Add(new UpdateWeatherEntryRequestModel
                    {
                        Id = weatherEntry.Id,
                        Time = weatherEntry.Time,
                        Temperature = weatherEntry.Temperature,
                        Humidity = weatherEntry.Humidity,
                        WindSpeed = weatherEntry.WindSpeed,
                        WindBearing = weatherEntry.WindBearing,
                        Precipitation = weatherEntry.Precipitation,
                        Type = weatherEntry.Type.Value,
                        TemperatureFromSensor = weatherEntry.TemperatureFromSensor,
                    });
                }
            }

            target.WeatherEntries = entries.ToArray();

            return target;
        }

        /// <summary>
        /// Stores a header offline. Only SectionId is kept, not the Section object, so loading goes
        /// through the reverse overload's section parameter. CanChange is not stored.
        /// </summary>
        public static WeatherHeaderOfflineModel Map(WeatherHeaderOfflineModel target, WeatherHeader source)
        {
            target.Id = source.Id;
            target.DayId = source.DayId;
            target.SectionId = source.SectionId;
            target.Description = source.Description;
            target.Date = source.Date;
            target.IsAuthor = source.IsAuthor;
            target.EditState = source.EditState;

            target.WeatherEntries = new List<WeatherEntryOfflineModel>();

            if (source.WeatherEntries != null)
            {
                foreach (var weatherEntry in source.WeatherEntries)
                {
                    target.WeatherEntries.Add(new WeatherEntryOfflineModel
                                              {
                                                  Id = weatherEntry.Id,
                                                  WeatherHeaderId = source.Id,
                                                  Time = weatherEntry.Time,
                                                  Temperature = weatherEntry.Temperature,
                                                  Humidity = weatherEntry.Humidity,
                                                  WindSpeed = weatherEntry.WindSpeed,
                                                  WindBearing = weatherEntry.WindBearing,
                                                  Precipitation = weatherEntry.Precipitation,
                                                  Type = weatherEntry.Type,
                                                  TemperatureReadOnly = weatherEntry.TemperatureReadOnly,
                                                  TemperatureFromSensor = weatherEntry.TemperatureFromSensor,
                                                  UpdatedAt = weatherEntry.UpdatedAt,
                                                  CreatedAt = weatherEntry.CreatedAt,
                                                  HoursAfterLegalDeadline = weatherEntry.HoursAfterLegalDeadline,
                                              });
                }
            }

            return target;
        }

        /// <summary>
        /// Fills weather from a history lookup. Only Description and the entries are replaced; the
        /// target's Id, DayId and Section keep their values. The new entries get no Id,
        /// WeatherHeaderId, TemperatureReadOnly or timestamps, and they are not sorted.
        /// </summary>
        public static WeatherHeader Map(WeatherHeader target, GetWeatherHistoryResponse source)
        {
            target.Description = source.Description;
            target.WeatherEntries = new List<WeatherEntry>();

            if (source.Items != null)
            {
                foreach (var weatherEntry in source.Items)
                {
                    target.WeatherEntries.Add(new WeatherEntry
                    {
                        Time = weatherEntry.Time,
                        Temperature = weatherEntry.Temperature,
                        Humidity = weatherEntry.Humidity,
                        WindSpeed = weatherEntry.WindSpeed,
                        WindBearing = weatherEntry.WindBearing,
                        Precipitation = weatherEntry.Precipitation,
                        Type = weatherEntry.Type,
                        TemperatureFromSensor = weatherEntry.TemperatureFromSensor ?? false,
                    });
                }
            }

            return target;
        }
    }
    #endregion
}
