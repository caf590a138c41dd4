/*
 * Collects BIOS IQ telemetry through the platform services object in two ways. Preboot events
 * arrive as JSON strings from every preboot source. Each one is repaired, deserialized into a
 * generic event with a checked or substituted log time and a flattened data list, and wrapped with
 * a collection time; after that, every source's records are deleted. EC MMIO readings arrive as a
 * raw byte buffer for a protobuf message type, fetched with a group and index from one table. Each
 * message field is then cut from that buffer at a bit offset and length from a second table and
 * written through reflection.
 */
using Torritix.TechHub.Common;
using Torritix.TechHub.Datatypes;
using Torritix.TechHub.Metadata;
using Torritix.TechHub.Plugins.CommonPlatformServices.Interfaces;
using Torritix.TechHub.Sdk.Common.Utilities.Logging;
using Torritix.TechHub.Sdk.Common.Utilities.Helpers;
using Google.Protobuf.WellKnownTypes;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Collections;
using System.Runtime.InteropServices;
using System.Text;
using Google.Protobuf.Reflection;
using Newtonsoft.Json.Serialization;
using System.Reflection;
using System.Globalization;
using Google.Protobuf;
using Type = System.Type;

namespace Torritix.TechHub.Plugins;

/// <summary>
/// Both retrieval paths may return null instead of an empty list when there is no source or no
/// data.
/// </summary>
public interface IBiosIqRetriever {
	List<BiosIqEx> GetPrebootBiosIq(DateTime lastCollectionTime);
	List<BiosIqEx> GetEcMmioBiosIq( Type scenarioType );
}

public class BiosIqRetriever : DebugExProperty, IBiosIqRetriever {

	readonly IDtpLog _log;
	readonly ICommonPlatformServices _cps;

	/// <summary>
	/// Maps each EC MMIO message type to the (Group, Index) pair passed to GetMmioBiosIqEvents; a
	/// type missing here makes GetEcMmioBiosIq throw KeyNotFoundException.
	/// </summary>
	readonly Dictionary<Type, (byte Group, byte Index)> _idMap = new()
	{
		{ typeof( BiosIqMmioEcProchotStatus ), (0x00, 0x00) },
		{ typeof( BiosIqMmioEcPlxStatus ), (0x00, 0x01) },
		{ typeof( BiosIqMmioEcKbBacklight ), (0x00, 0x02) },
		{ typeof( BiosIqMmioEcNonTorritixBattStatus ), (0x00, 0x03) },
		{ typeof( BiosIqMmioEcBootflags ), (0x00, 0x04) },
		{ typeof( BiosIqMmioEcAcpiWakeupSource ), (0x00, 0x05) },
		{ typeof( BiosIqMmioEcPowerData ), (0x00, 0x06) },
		{ typeof( BiosIqMmioEcRtcData ), (0x00, 0x07) },
		{ typeof( BiosIqMmioEcCableOcp ), (0x02, 0x00) },
		{ typeof( BiosIqMmioEcGetTypeCTotalPortNum ), (0x02, 0x01) },
		{ typeof( BiosIqMmioEcGetTypeCPdStatus ), (0x02, 0x02) },
		{ typeof( BiosIqMmioEcTorritixDiagAcId ), (0x02, 0x03) }
	};

	/// <summary>
	/// Gives, per message type and protobuf field number, where the field sits in the raw MMIO
	/// buffer, with bit 0 being the lowest bit of the first byte. Every named field of a requested
	/// message needs an entry or the lookup throws. A null length keeps all bits from the offset to
	/// the buffer end. Example: PROCHOT field 11 (offset 32, length 16) is bytes 4 and 5, low byte
	/// first.
	/// </summary>
	readonly Dictionary<(Type proto, int field), (int OffsetInBits, int? LengthInBits)> _bitLocationMap = new()
	{
		{ ( typeof( BiosIqMmioEcProchotStatus ), 1 ), (0, 1) },
		{ ( typeof( BiosIqMmioEcProchotStatus ), 2 ), (16, 1) },
		{ ( typeof( BiosIqMmioEcProchotStatus ), 3 ), (1, 1) },
		{ ( typeof( BiosIqMmioEcProchotStatus ), 4 ), (17, 1) },
		{ ( typeof( BiosIqMmioEcProchotStatus ), 5 ), (2, 1) },
		{ ( typeof( BiosIqMmioEcProchotStatus ), 6 ), (18, 1) },
		{ ( typeof( BiosIqMmioEcProchotStatus ), 7 ), (3, 1) },
		{ ( typeof( BiosIqMmioEcProchotStatus ), 8 ), (19, 1) },
		{ ( typeof( BiosIqMmioEcProchotStatus ), 9 ), (4, 1) },
		{ ( typeof( BiosIqMmioEcProchotStatus ), 10 ), (20, 1) },
		{ ( typeof( BiosIqMmioEcProchotStatus ), 11 ), (32, 16) },
		{ ( typeof( BiosIqMmioEcPlxStatus ), 1 ), (0, 1) },
		{ ( typeof( BiosIqMmioEcPlxStatus ), 2 ), (1, 1) },
		{ ( typeof( BiosIqMmioEcPlxStatus ), 3 ), (2, 1) },
		{ ( typeof( BiosIqMmioEcPlxStatus ), 4 ), (3, 1) },
		{ ( typeof( BiosIqMmioEcPlxStatus ), 5 ), (4, 1) },
		{ ( typeof( BiosIqMmioEcPlxStatus ), 6 ), (5, 1) },
		{ ( typeof( BiosIqMmioEcPlxStatus ), 7 ), (6, 1) },
		{ ( typeof( BiosIqMmioEcPlxStatus ), 8 ), (7, 1) },
		{ ( typeof( BiosIqMmioEcPlxStatus ), 9 ), (16, 16) },
		{ ( typeof( BiosIqMmioEcKbBacklight ), 1 ), (0, 16) },
		{ ( typeof( BiosIqMmioEcNonTorritixBattStatus ), 1 ), (0, 1) },
		{ ( typeof( BiosIqMmioEcNonTorritixBattStatus ), 2 ), (1, 1) },
		{ ( typeof( BiosIqMmioEcNonTorritixBattStatus ), 3 ), (8, 8) },
		{ ( typeof( BiosIqMmioEcNonTorritixBattStatus ), 4 ), (16, 16) },
		{ ( typeof( BiosIqMmioEcBootflags ), 1 ), (0, 1) },
		{ ( typeof( BiosIqMmioEcBootflags ), 2 ), (1, 1) },
		{ ( typeof( BiosIqMmioEcBootflags ), 3 ), (2, 1) },
		{ ( typeof( BiosIqMmioEcBootflags ), 4 ), (3, 1) },
		{ ( typeof( BiosIqMmioEcBootflags ), 5 ), (4, 1) },
		{ ( typeof( BiosIqMmioEcBootflags ), 6 ), (5, 1) },
		{ ( typeof( BiosIqMmioEcBootflags ), 7 ), (6, 1) },
		{ ( typeof( BiosIqMmioEcBootflags ), 8 ), (7, 1) },
		{ ( typeof( BiosIqMmioEcAcpiWakeupSource ), 1 ), (0, 1) },
		{ ( typeof( BiosIqMmioEcAcpiWakeupSource ), 2 ), (1, 1) },
		{ ( typeof( BiosIqMmioEcAcpiWakeupSource ), 3 ), (2, 1) },
		{ ( typeof( BiosIqMmioEcAcpiWakeupSource ), 4 ), (4, 1) },
		{ ( typeof( BiosIqMmioEcAcpiWakeupSource ), 5 ), (5, 1) },
		{ ( typeof( BiosIqMmioEcPowerData ), 1 ), (0, 16) },
		{ ( typeof( BiosIqMmioEcPowerData ), 2 ), (16, 16) },
		{ ( typeof( BiosIqMmioEcPowerData ), 3 ), (32, 16) },
		{ ( typeof( BiosIqMmioEcPowerData ), 4 ), (48, 16) },
		{ ( typeof( BiosIqMmioEcPowerData ), 5 ), (64, 16) },
		{ ( typeof( BiosIqMmioEcPowerData ), 6 ), (80, 16) },
		{ ( typeof( BiosIqMmioEcPowerData ), 7 ), (96, 8) },
		{ ( typeof( BiosIqMmioEcPowerData ), 8 ), (104, 8) },
		{ ( typeof( BiosIqMmioEcPowerData ), 9 ), (112, 8) },
		{ ( typeof( BiosIqMmioEcPowerData ), 10 ), (120, 16) },
		{ ( typeof( BiosIqMmioEcRtcData ), 1 ), (0, 8) },
		{ ( typeof( BiosIqMmioEcRtcData ), 2 ), (8, 8) },
		{ ( typeof( BiosIqMmioEcCableOcp ), 1 ), (0, 1) },
		{ ( typeof( BiosIqMmioEcCableOcp ), 2 ), (1, 1) },
		{ ( typeof( BiosIqMmioEcCableOcp ), 3 ), (8, 1) },
		{ ( typeof( BiosIqMmioEcCableOcp ), 4 ), (9, 1) },
		{ ( typeof( BiosIqMmioEcCableOcp ), 5 ), (16, 1) },
		{ ( typeof( BiosIqMmioEcCableOcp ), 6 ), (17, 1) },
		{ ( typeof( BiosIqMmioEcCableOcp ), 7 ), (24, 16) },
		{ ( typeof( BiosIqMmioEcGetTypeCTotalPortNum ), 1 ), (0, 8) },
		{ ( typeof( BiosIqMmioEcGetTypeCPdStatus ), 1 ), (0, 1) },
		{ ( typeof( BiosIqMmioEcGetTypeCPdStatus ), 2 ), (1, 1) },
		{ ( typeof( BiosIqMmioEcGetTypeCPdStatus ), 3 ), (2, 1) },
		{ ( typeof( BiosIqMmioEcGetTypeCPdStatus ), 4 ), (3, 1) },
		{ ( typeof( BiosIqMmioEcTorritixDiagAcId ), 1 ), (0, 16) },
		{ ( typeof( BiosIqMmioEcTorritixDiagAcId ), 2 ), (16, 1) },
		{ ( typeof( BiosIqMmioEcTorritixDiagAcId ), 3 ), (17, 1) }
	};

	/// <summary>
	/// Constructor
	/// </summary>
	public BiosIqRetriever( IDtpLog log , ICommonPlatformServices cps ) : base( log ) {

		// The same log is also handed to the base class.
		_log = log;
		_cps = cps;
	}

	/// <summary>
	/// Retrieves Preboot BiosIq telemetry
	/// </summary>
	public List<BiosIqEx> GetPrebootBiosIq( DateTime lastCollectionTime ) {
		List<BiosIqEx> retList = new();
		// Holds the raw JSON of all sources, gathered before any parsing.
		List<string> _events = new();
		// Running time base for substitute log times; it starts at lastCollectionTime and moves
		// forward on boot events and in the final pass.
		DateTime maxLogTime = lastCollectionTime;
		// Turns true once a boot event lacks a usable LogTime and stays true for the rest of the
		// call.
		bool SyntheticBootTime = false;

		List<IPrebootBiosIqSource> sources = _cps.EnumeratePrebootBiosIqSources();
		// No sources gives null rather than an empty list.
		if( sources.Count == 0 ) {
			return null;
		}
		//gather the telemetry
		foreach( IPrebootBiosIqSource src in sources ) {
			foreach( string item in src.GetEventsJson()  ) {
				if( !string.IsNullOrWhiteSpace( item ) ) {
					_events.Add( item );
				}
			}
		}

		foreach( string bElement in _events.AsEnumerable() ) {
			try {
				bool noLogTime = false;

				BiosIqGenericEvent item = new();
				//check to see if we are getting a weird double case like this: ":"": "False"" only in dev case
				JObject instance = (JObject)JsonConvert.DeserializeObject( CheckExceptionString( bElement ) , new JsonSerializerSettings {
					ReferenceLoopHandling = ReferenceLoopHandling.Ignore
				} );
				// An empty object yields no event.
				if( !instance.HasValues ) {
					continue;
				}

				//Since we are getting malformed strings on ARM platforms. Will use JSONSerializerSettings to convert an ISO 8601 date/time
				JsonSerializerSettings jsonSettings = new JsonSerializerSettings {
					ContractResolver = new TimeStampContractResolver()
				};
				// LogTime is re-derived below from the raw token, so the value mapped here is
				// overwritten.
				item = instance.ToObject<BiosIqGenericEvent>( JsonSerializer.CreateDefault( jsonSettings ) );
				//if the eventname/scenarioName is from boot and the logTime is empty, we need to use the bootTimeStamp field
				if( item.EventName == "BIOSIQ_BOOT_EVENT" && item.ScenarioName == "AtBoot" ) {
					// A boot event resets the time base: a valid LogTime becomes maxLogTime;
					// otherwise maxLogTime falls back to lastCollectionTime and the TimeStamp
					// entries in the data are tried further down.
					if( TryParse<string>( instance["LogTime"] , out var BootTime ) && !string.IsNullOrEmpty( BootTime ) && FlexibleDateTimeParser.TryParse( BootTime, out var xTime ) && IsLogTimeValid(lastCollectionTime, xTime)) {
						maxLogTime = xTime;
					} else {
						maxLogTime = lastCollectionTime;
						SyntheticBootTime = true;
					}
				}
				string? logTimeStr;
				// A missing, null or empty LogTime is replaced by the time base, written in
				// invariant culture so it parses back.
				if (!TryParse<string>(instance["LogTime"], out logTimeStr) || string.IsNullOrEmpty(logTimeStr))
				{
					_log.Error("Manipulating logTime as it might be empty or failed to be deserialized.");
					noLogTime = true;
					logTimeStr = maxLogTime.ToString(CultureInfo.InvariantCulture);
				}

				// A LogTime that parses but fails IsLogTimeValid is also replaced. Example:
				// lastCollectionTime at noon and an event logged at 11:00 the same day is rejected
				// and marked generated.
				if (!FlexibleDateTimeParser.TryParse(logTimeStr, out DateTime logTime) || !IsLogTimeValid(lastCollectionTime, logTime))
				{
					_log.Error($"Manipulating logTime as it might be invalid [{logTime}], lastCollectionTime [{lastCollectionTime}].");
					noLogTime = true;
					logTimeStr = maxLogTime.ToString(CultureInfo.InvariantCulture);
				}

				// Parses again so that logTime holds the final value, original or substituted;
				// only an unparseable time base skips the event.
				if (!FlexibleDateTimeParser.TryParse(logTimeStr, out logTime))
				{
					_log.Error("Skipping event as parsing it failed");
					continue;
				}

				// Stored in UTC; ToUniversalTime treats a DateTime of unspecified kind as local.
				item.LogTime = Timestamp.FromDateTime(logTime.ToUniversalTime());
				// Marks placeholder times so the final pass can replace them with spaced values.
				item.IsLogTimeGenerated = noLogTime;

				//parse the Data field and add it to the output data
				if( instance["Data"] != null ) {
					item.Data.Clear();
					// Each array element must be a JSON object; each of its properties becomes one
					// map entry.
					foreach( JToken dElement in instance["Data"] ) {
						ScenarioDataMap map = new();
						foreach( JProperty element in dElement.Cast<JProperty>() ) {
							// Nested objects or arrays are kept as compact JSON text and scalars
							// as plain strings, so {"Temp":{"C":40}} stores {"C":40} under Temp.
							string mValue = element.Value.HasValues ? element.Value.ToString( Formatting.None ) : element.Value.ToString();
							map.DataMap.Add( element.Name, mValue );
						}

                        item.Data.Add(map);
					}
				}
				
				//if we are getting a boot event, we need to be prepared for the scenario where the logTime is empty.
				if( SyntheticBootTime && item.EventName == "BIOSIQ_BOOT_EVENT" && item.ScenarioName == "AtBoot" ) {
					// Each map whose TimeStamp is valid moves maxLogTime, so the last valid one
					// wins. This event keeps the substitute it already got; the new base affects
					// later events and the final pass.
					foreach( ScenarioDataMap dm in item.Data ) {
						// attempt to use the timestamp in the data, otherwise, set to original value of maxLogTime.
						if( dm.DataMap.TryGetValue( "TimeStamp", out string dMap ) && FlexibleDateTimeParser.TryParse( dMap, out var dTime ) && IsLogTimeValid(lastCollectionTime, dTime)) {
							_log.Error( "Using bootTimeStamp as LogTime was not present or empty." );
							maxLogTime = dTime;
						}
					}
				}

				// A missing or non-boolean token leaves IsMfgTelemetry at its deserialized value.
				if( TryParse<bool>( instance["IsMfgTelemetry"] , out var isMfg ) ) {
					item.IsMfgTelemetry = isMfg;
				}
				// CollectionTime is the moment of retrieval, not of the event.
				retList.Add( new BiosIqEx {
					InstanceId = item.ScenarioName,
					CollectionTime = DateTimeOffset.UtcNow,
					Data = item
				} );
			} catch( JsonException ex ) {
				//we will skip malformed events for now
				_log.Warning( $"Skipping event {bElement} due to a serialization error." ).Trace( ex );
				// The skipped event is still deleted from its source below.
				continue;
			}
		}
        
        // Runs after all events are parsed, in list order. Each event with a generated time gets
        // the time base plus one more second, so placeholders are distinct and ordered: a base of
        // 10:00:00 and two such events give 10:00:01 and 10:00:02.
        foreach( BiosIqGenericEvent item in retList.Select( e => e.Data ).Cast<BiosIqGenericEvent>() ) {
            // attempt to shore up the logic above to add +1 second per event that does not have a timestamp.
            if( item.IsLogTimeGenerated.HasValue && item.IsLogTimeGenerated.Value ) {
	            maxLogTime = maxLogTime.AddSeconds( 1 );
	            item.LogTime = Timestamp.FromDateTime( maxLogTime.ToUniversalTime() );
            }
        }
        //need to clear the bios_iq records as we have now requested them.
        foreach( IPrebootBiosIqSource src in sources ) {
	        // Deletion comes after every event was read, skipped ones included, so skipped events
	        // are not offered again on a later call.
	        src.DeleteAllRecords();
        }
        return retList;
	}

    public List<BiosIqEx> GetEcMmioBiosIq(Type scenarioType) {
		// Protobuf reflection needs an IMessage, so other types are rejected before any device
		// read.
		if (!scenarioType.IsAssignableTo(typeof(IMessage)))
		{
			throw new ArgumentException("Invalid type provided, not an IMessage");
		}

		var biosIqReading = (IMessage)Activator.CreateInstance(scenarioType);
		// Throws KeyNotFoundException for types not in _idMap.
		var idTuple = _idMap[scenarioType];
		
		var rawData = _cps.GetMmioBiosIqEvents(idTuple.Group, idTuple.Index);
		if (rawData == null)
		{
			_log.Error($"No event provided for type {scenarioType.Name}");
			return null;
		}

		// Fields are filled in field-number order; unnamed fields are ignored.
		foreach (FieldDescriptor fieldDescriptor in (from f in biosIqReading.Descriptor.Fields.InFieldNumberOrder()
				where !string.IsNullOrWhiteSpace(f.Name)
				select f))
		{
			(int offset, int? length) = _bitLocationMap[new ValueTuple<Type, int>(scenarioType, fieldDescriptor.FieldNumber)];
			int OffsetInBits = offset;
			int LengthInBits = length.GetValueOrDefault();
			// A fresh BitArray is built per field because RightShift and the length change modify
			// it in place.
			var bits = new BitArray(rawData);
			// Moves the field's first bit to index 0 and fills the top with zeros.
			bits.RightShift(OffsetInBits);
			if (LengthInBits > 0)
			{
				// Drops bits above the field; with no length, the rest of the buffer is kept.
				bits.Length = LengthInBits;
			}

			// One byte more than the whole bytes needed, so 16 bits give 3 bytes and 1 bit gives 1
			// byte; CopyTo packs index 0 into the lowest bit of b[0].
			var b = new byte[bits.Length/8 + 1];
			bits.CopyTo(b, 0);

			Type refType = biosIqReading.GetType();
			string firstLetter = char.ToUpper(fieldDescriptor.Name[0]).ToString();
			PropertyInfo prop;
			{
				var name = fieldDescriptor.Name;
				// Only the first letter of the proto field name is upper-cased; if no property has
				// that name, the field stays unset without any log entry.
				prop = refType.GetProperty(firstLetter + name.Substring(1, name.Length - 1));
			}

			if (prop != null)
			{
				if( prop.PropertyType == typeof(string) ) {
					try {
						// Every byte of b, the extra final byte included, becomes one ASCII
						// character.
						prop.SetValue(biosIqReading, Encoding.ASCII.GetString(b));
						continue;
					} catch( Exception ex ) {
						_log.Error($"Error setting value for {fieldDescriptor.Name}: {ex.Message}");
						continue;
					}
				}

				// The array is pinned so its address stays fixed while PtrToStructure reads from
				// it. The finally block always releases the pin, even when reading or setting
				// fails. The buffer is zero-padded to the widest primitive so the read stays
				// inside it.
				Array.Resize( ref b, Math.Max( b.Length, sizeof( ulong ) ) );
				GCHandle pinnedMemory = GCHandle.Alloc( b, GCHandleType.Pinned );
				try {
					// Nullable properties are read as their underlying type.
					Type type = Nullable.GetUnderlyingType( prop.PropertyType ) ?? prop.PropertyType;
					// Reads in native byte order, so on little-endian machines a 1-bit field set
					// to 1 gives {1,0,...} and reads as 1.
					object bitVal = Marshal.PtrToStructure( pinnedMemory.AddrOfPinnedObject(), type );
					prop.SetValue(biosIqReading, bitVal);
				} catch( Exception ex ) {
					_log.Error( $"Error setting value for {fieldDescriptor.Name}: {ex.Message}" );
				} finally {
					pinnedMemory.Free();
				}
			}
		}
		
		// The result always holds exactly one entry, named after the message type.
		return new List<BiosIqEx>
		{
			new()
			{
				InstanceId = scenarioType.Name,
				CollectionTime = DateTimeOffset.UtcNow,
				Data = biosIqReading
			}
		};
	}


    #region private methods

    bool IsLogTimeValid(DateTime lastCollectionTime, DateTime thisDateTime)
    {
	    // Accepts year 2019 or later, no later than the local current time, and no earlier than
	    // lastCollectionTime (equal is allowed).
	    return thisDateTime.Year >= 2019 && thisDateTime <= DateTime.Now && lastCollectionTime <= thisDateTime;
    }
    /// <summary>
    /// This is to manipulate the telemetry if the variables are not encapsulated in quotes
    /// </summary>
    string CheckExceptionString( string testString ) {
        // Input without a colon followed by two quotes is returned unchanged.
        int inspectStart = testString.IndexOf( ":\"\"" );
        if( inspectStart < 0 ) {
            return testString;
        }
        StringBuilder sb = new( testString );
        while( true ) {
            // Searches run on the original string while edits go to the builder; each edit swaps
            // one character for one, so indexes stay aligned.
            int iStart = testString.IndexOf( ":\"\"" , inspectStart );
            if( iStart <= 0 ) {
                break;
            }
            // The next doubled quote after the opening pair is taken as the end of the wrapped
            // value.
            int iEnd = testString.IndexOf( @"""""" , iStart + 2 );
            if( iEnd <= 0 ) {
                break;
            }
            // The next search starts one character past this match, so the loop ends once no later
            // match remains.
            inspectStart = testString.IndexOf( ":\"\"" , iStart ) + 1;
            if( inspectStart != iEnd ) {
                // Turns the outer quotes into braces: :""Name": "False"" becomes :{"Name":
                // "False"}.
                sb[iStart + 1] = '{';
                sb[iEnd + 1] = '}';
            }
        }
        return sb.ToString();
    }

    /// <summary>
    /// This tryParse method converts the token to T and returns false when the token is missing or cannot be converted
    /// </summary>
    bool TryParse<T>( JToken token , out T value ) {
		// value is default(T) on every false return.
		value = default( T );
        if( token is null) {
            return false;
        }

        //if the particular field is not found and the field value is empty, it will throw an exception. implemented try catch to handle the exceptions and return false.
        try {
			// Conversion failures, such as a non-boolean string read as bool, are logged at info
			// level and returned as false instead of thrown.
			value = token.ToObject<T>();
			return true;
        } catch( Exception e ) {
            _log.Info( $"Exception raised creating object for value {token?.Path} : {token}. Exception: {e}" );
			return false;
        }
    }

	
	#endregion
	


}
