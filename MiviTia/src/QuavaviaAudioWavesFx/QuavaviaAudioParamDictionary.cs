/*
 * Builds lookup tables from lists of enum member names, with one method each for the parameter,
 * chunk and meter enums. Each method maps every string that parses to its enum value and skips any
 * that do not. The three methods share one pattern and keep no state.
 */
using System;
using System.Collections.Generic;
using AlriNo;

namespace QuavaviaAudioWavesFx
{
    class QuavaviaAudioParamDictionary
    {
        public static Dictionary<string, APIValueType> BuildMap(List<string> strAppParams)
        {
            var dictionary = new Dictionary<string, APIValueType>();
            foreach (var strApp in strAppParams)
            {
                try
                {
                    // Enum.Parse here is case-sensitive and also accepts numeric text, so "5"
                    // yields value 5 even when no member has it. A null or unknown entry throws
                    // and is skipped.
                    var param = (APIValueType)Enum.Parse(typeof(APIValueType), strApp);
                    // Indexer assignment lets a repeated name overwrite its earlier entry instead
                    // of throwing.
                    dictionary[strApp] = param;
                }
                catch (Exception)
                {
                    continue;
                }
            }
            return dictionary;
        }

        public static Dictionary<string, ChunkValueType> BuildChunkMap(List<string> strAppChunks)
        {
            var dictionary = new Dictionary<string, ChunkValueType>();
            foreach (var strChunk in strAppChunks)
            {
                try
                {
                    var chunk = (ChunkValueType)Enum.Parse(typeof(ChunkValueType), strChunk);
                    dictionary[strChunk] = chunk;
                }
                catch (Exception)
                {
                    continue;
                }
            }
            return dictionary;
        }

        public static Dictionary<string, APIMeterValueType> BuildMeterMap(List<string> strAppMeters)
        {
            var dictionary = new Dictionary<string, APIMeterValueType>();
            foreach (var strMeter in strAppMeters)
            {
                try
                {
                    var meter = (APIMeterValueType)Enum.Parse(typeof(APIMeterValueType), strMeter);
                    dictionary[strMeter] = meter;
                }
                catch (Exception)
                {
                    continue;
                }
            }
            return dictionary;
        }
    }
}
