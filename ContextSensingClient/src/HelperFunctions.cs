/*
 * Turns the raw payloads the service sends with OnEvent into an EventType and, for proximity
 * events, a distance value. GetEventType tries the payload's string form as an enum name, then as
 * display-information JSON, then as proximity JSON, and returns UNKNOWN if none match.
 * GetEventData extracts the distance only after the type is known.
 */
using Newtonsoft.Json;
using System;

namespace ContextSensingClient
{
    class DisplayInformationItem
    {
        /// <summary>
        /// Compared against the deserialized type field to recognise a display-information payload.
        /// </summary>
        public static string Identifier = "urn:x-intel:context:type:display:information";
        public int NumberOfMonitors;
        public bool PresentationMode;
        public string dateTime;
        public long ms;
        public string type;
    }

    class ProximityValue
    {
        public string SensorSerialNumber;
        /// <summary>
        /// Nullable, so a proximity payload without a distance yields null.
        /// </summary>
        public float? DistanceInMillimeters;
        public bool HumanPresence;
        public DateTimeOffset Timestamp;
        public int Fusion;
        public uint PresenceConfidence;
        public uint Attention;
        public uint AttentionConfidence;
        public uint Capability;
        public bool DistanceCapable;
        public bool WakeCapable;
    }

    static class HelperFunctions
    {
        private static Logger logger = new Logger();

        public static EventType GetEventType(object eventObject)
        {
            EventType eventType = EventType.UNKNOWN;
            // A null eventObject throws here, outside the try blocks; the callback handlers catch
            // it.
            string eventString = eventObject.ToString();

            // Enum.TryParse also accepts numeric strings, so "2" parses as EVENT_WAL. The string
            // "EVENT_WOA" returns EVENT_WOA without any JSON parsing.
            if (! Enum.TryParse<EventType>(eventString, out eventType))
            {
                eventType = EventType.UNKNOWN;
                try
                {
                    // Non-JSON text throws and is only logged. A JSON literal null yields a null
                    // object, and the field access then throws into the same catch.
                    DisplayInformationItem deserializedEvent = JsonConvert.DeserializeObject<DisplayInformationItem>(eventString);
                    if(deserializedEvent.type == DisplayInformationItem.Identifier)
                    {
                        return EventType.EVENT_EXTERNAL_MONITOR;
                    }
                }
                catch(Exception e)
                {
                    logger.Debug($"Exception thrown in GetEventType for display information. {e.Message}");
                }
                try
                {
                    ProximityValue deserializedEvent = JsonConvert.DeserializeObject<ProximityValue>(eventString);
                    // For example, {"DistanceCapable":true,"DistanceInMillimeters":450} returns
                    // PROXIMITY; with DistanceCapable false or absent the result stays UNKNOWN.
                    if(deserializedEvent.DistanceCapable == true)
                    {
                        return EventType.PROXIMITY;
                    }
                }
                catch(Exception e)
                {
                    logger.Debug($"Exception thrown in GetEventType for proximity value. {e.Message}");
                }
            }

            return eventType;
        }

        public static object GetEventData(EventType eventType, object eventObject)
        {
            object deserializedEvent = null;
            string eventString = eventObject.ToString();
            // Every other event type returns null. The deserialize is unguarded, so bad JSON
            // throws to the caller.
            if (eventType.Equals(EventType.PROXIMITY))
            {
                deserializedEvent = JsonConvert.DeserializeObject<ProximityValue>(eventString).DistanceInMillimeters;
            }
            return deserializedEvent;
        }
    }
}
