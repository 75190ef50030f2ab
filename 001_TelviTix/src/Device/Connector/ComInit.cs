/*
 * Builds the same lamp list as Com.LoadLamps, with the same names, types and addresses, but reads
 * no points from the device, so every lamp starts empty.
 */
using System.Collections.Generic;

namespace TelviTix.Device.Connector
{
    class ComInit : Com
    {
        public override bool LoadLamps(List<Lamp> lamps)
        {
            _processMax = _communication.Version.NumberOfSpots+1;
            lamps.Clear();
            if (_communication.Version.HasT5Channel)
            {
                for (int i = 0; i < 2; i++)
                {
                    var lamp = new Lamp(Lamp.Types.T5);
                    lamp.Address = i;
                    lamp.Name = "T5 Channel " + (i + 1);
                    lamps.Add(lamp);
                }
            }

            for (int i = 0; i < _communication.Version.NumberOfSpots; i++)
            {
                var lamp = new Lamp(Lamp.Types.LED);
                lamp.Address = i + 1;
                lamp.Name = "LED Module " + (i + 1);
                lamps.Add(lamp);
                // Progress is reported once per spot, but _process is not advanced here, so the
                // percentage stays at its earlier value.
                _updateWorker();
            }
            return true;
        }
    }
}
