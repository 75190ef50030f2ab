/*
 * Builds a fixed lamp list without reading any points: two T5 channels at addresses 0 and 1, then
 * NumberOfSpots LED modules at addresses 1 upwards. Progress is reported from ProgressedBytes.
 */
using System;
using System.Collections.Generic;

namespace TelviTix.Device.Connector
{
    class SpiInit : SpiConn
    {
        public override bool LoadLamps(List<Lamp> lamps)
        {
            var result = true;
            var i = 1;
            lamps.Clear();
            try
            {
                var lamp1 = new Lamp(Lamp.Types.T5);
                lamp1.Name = "T5 Channel 1";
                lamp1.Address = 0;
                lamps.Add(lamp1);
                var lamp2 = new Lamp(Lamp.Types.T5);
                lamp2.Name = "T5 Channel 2";
                lamp2.Address = 1;
                lamps.Add(lamp2);
                for (int x = 0; x < NumberOfSpots; x++)
                {
                    var lamp = new Lamp(Lamp.Types.LED);
                    lamp.Address = i++;
                    lamp.Name = "LED Module " + (x + 1);
                    lamps.Add(lamp);
                }
            }
            catch (Exception)
            {
                result = false;
            }

            // Runs whether building the list succeeded or failed.
            _spi.TransactionEnd();

            return result;
        }

        protected override void _updateWorker()
        {
            if (Worker != null)
            {
                // Progress is ProgressedBytes out of 20; for example, 5 bytes give 25.
                int bytesMax = 20;
                Worker.ReportProgress((int)((ProgressedBytes / (double)bytesMax) * 100.0));
            }
        }
    }
}
