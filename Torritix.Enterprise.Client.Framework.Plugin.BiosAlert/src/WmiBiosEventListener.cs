/*
 * Turns raw BIOS event bytes into ushort words and raises UserMessageArrived or
 * StatusChangeArrived with the payload words; other event types are ignored. Input comes by two
 * paths. A WMI watcher on root\wmi BIOSEvent, started in the constructor, delivers length-prefixed
 * records. DTP subscription items each carry one record that starts with the type word. Both paths
 * pair bytes little-endian, low byte first, and drop a trailing odd byte.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Management;
using Torritix.Enterprise.Client.Framework.Contract.DtpAdapter;

namespace Torritix.Enterprise.Client.Framework.Plugin.BiosAlert
{
    internal class WmiBiosEventListener : IDtpCallback
    {
        private ManagementEventWatcher _biosEventWatcher;

        #region enum Values
        // Not all defines because that is not required for us at the moment
        private enum BiosEventType : ushort
        {
            KeyOrButton = 0x10, //Not discoded here because we do not have handler for these events at the moment
            StatusChange = 0x11,
            UserMessage = 0x12,
            ThermalEvent = 0x13,
        }
        #endregion

        public event EventHandler<ushort[]> UserMessageArrived;
        public event EventHandler<ushort[]> StatusChangeArrived;

        public WmiBiosEventListener()
        {
            
            // Start() begins delivery at once, so the watcher is live when the constructor
            // returns. Exceptions are rethrown to the creator.
            ManagementScope scope = new ManagementScope("root\\wmi");
           
            try
            {
                WqlEventQuery biosEventQuery = new WqlEventQuery("SELECT * FROM BIOSEvent");
                _biosEventWatcher = new ManagementEventWatcher(scope, biosEventQuery);
                _biosEventWatcher.EventArrived += new EventArrivedEventHandler(BiosEventArrived);
                _biosEventWatcher.Start();
            }
            catch(Exception)
            {
                throw;
            }
          
        }

        private void BiosEventArrived(object sender, EventArrivedEventArgs e)
        {
            var data = e.NewEvent.GetPropertyValue("Data") as ManagementBaseObject;

            if (data == null)
                return;

            if (data.GetPropertyValue("Bytes") == null)
                return;

            byte[] rawData = (byte[]) data.GetPropertyValue("Bytes");

            List<ushort> biosEventData = new List<ushort>();

            // Example: bytes 03 00 12 00 05 00 07 00 00 00 give the words [3, 0x12, 5, 7, 0].
            for (int i = 0; i < rawData.Length - 1; i += 2)
            {
                int x;
                x = rawData[i + 1];
                x <<= 8;
                x += rawData[i];

                biosEventData.Add((ushort) x);
            }

            bool proccessed = false;
            int currentIndex = 0;

            // Each record is a length word, which counts the type word plus the payload, followed
            // by the type. A zero length ends parsing, and the bound keeps a final lone word from
            // being read as a length. Trace of the example: length 3, type 0x12 (UserMessage),
            // payload [5, 7], next index 4, where the loop stops.
            while (!proccessed && currentIndex < biosEventData.Count - 1)
            {
                ushort length = biosEventData[currentIndex++];

                if (length > 0)
                {
                    switch ((BiosEventType)biosEventData[currentIndex])
                    {
                        case BiosEventType.StatusChange:
                            // Takes the length - 1 words after the type, so a length of 1 gives an
                            // empty payload. A length that reaches past the data makes GetRange
                            // throw.
                            this.StatusChangeArrived?.Invoke(this, biosEventData.GetRange(currentIndex + 1, length - 1).ToArray());
                            break;
                        case BiosEventType.UserMessage:
                            this.UserMessageArrived?.Invoke(this, biosEventData.GetRange(currentIndex + 1, length - 1).ToArray());
                            break;
                    }

                    // Skips the type and payload together, since currentIndex already points at
                    // the type word.
                    currentIndex += length;
                }
                else
                {
                    proccessed = true;
                }
            }
        }

        private void ProcessEventRawData(IEnumerable<byte> rawData)
        {
            List<ushort> biosEventData = new List<ushort>();
            // A null rawData makes the bound null and the comparison false. The list stays empty,
            // so no event is raised.
            for (int i = 0; i < (rawData?.Count() - 1); i += 2)
            {
                int x = (rawData.ElementAt(i + 1) << 8) | rawData.ElementAt(i);
                biosEventData.Add((ushort)x);
            }
            
            if (biosEventData.Any())
            {
                // There is no length prefix here: word 0 is the type and every remaining word is
                // payload.
                switch ((BiosEventType)biosEventData[0])
                {
                    case BiosEventType.StatusChange:
                        this.StatusChangeArrived?.Invoke(this, biosEventData.Skip(1).ToArray());
                        break;
                    case BiosEventType.UserMessage:
                        this.UserMessageArrived?.Invoke(this, biosEventData.Skip(1).ToArray());
                        break;
                }
            }
        }

        public void ReceiveSubscriptionData(List<StampedDatatypeItem> items)
        {
            foreach (var subscriptionData in items)
            {
                if (subscriptionData.Value is BiosEventData biosEventData)
                {
                    ProcessEventRawData(biosEventData.RawData);
                }
            }
        }
    }
}
