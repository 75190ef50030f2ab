/*
 * Supplies a fixed lamp setup without touching a device: two T5 channels and four LED modules,
 * each with ten nodes, plus a ten-entry color list. LoadColors must run before LoadLamps, because
 * every node takes _colors[0] and only LoadColors sets _colors. Saving does nothing, and the
 * version is always Hybrid.
 */
using System;
using System.Collections.Generic;
using System.Windows.Media;
using System.ComponentModel;

namespace TelviTix.Device.Connector
{
    
    class New : IConnector
    {
        #region members
        /// <summary>
        /// Each created lamp raises its counter by 10, and the counters are never reset. So LED
        /// modules get 20, 30, 40 and 50 on the first LoadLamps and continue from 60 on a second
        /// call.
        /// </summary>
        protected int tempIntensityLED = 20;
        protected int tempIntensityT5 = 60;

        protected const int NumberOfNodes = 10;
        protected const int NumberOfT5 = 2;
        protected const int NumberOfLED = 4;
        protected List<ElmeVia> _colors;
        #endregion

        #region public methods
        public bool SaveLamps(List<Lamp> lamps)
        {
            return true;
        }

        public bool LoadLamps(List<Lamp> lamps)
        {
            lamps.Clear();
            Lamp lamp = null;

            int address = 0;
            for (int i = 0; i < NumberOfT5; i++)
            {
                lamp = CreateT5("T5 Channel " + (i + 1).ToString());
                lamp.Address = address++;
                lamps.Add(lamp);
            }

            // LED addresses restart at 1 (1 to 4), independent of the T5 addresses 0 and 1.
            address = 1;
            for (int i = 0; i < NumberOfLED; i++)
            {
                lamp = CreateLED("LED Module " + (i + 1).ToString());
                lamp.Address = address++;
               
                lamps.Add(lamp);
            }
            
            return true;
        }


        public bool LoadVersion(ref DeviceVersion version)
        {
            version = DeviceVersion.Hybrid;
            return true;
        }

        protected Lamp CreateLED(string name)
        {
            var lamp = new Lamp(Lamp.Types.LED);
            CreateNodes(lamp, tempIntensityLED);
            tempIntensityLED += NumberOfNodes;
            lamp.Name = name;

            return lamp;
        }

        protected Lamp CreateT5(string name)
        {
            var lamp = new Lamp(Lamp.Types.T5);
            CreateNodes(lamp, tempIntensityT5);
            tempIntensityT5 += NumberOfNodes;
            lamp.Name = name;
            
            return lamp;
        }
        

        protected void CreateNodes(Lamp lamp, int intensity)
        {
            // Node i gets timestamp (i + 1) * 7854, so the ten nodes run from 7854 to 78540. All
            // of them share one intensity and the first color.
            int stamp = 7854;
            for (var i = 0; i < NumberOfNodes; i++)
            {
                Node node = new Node(((i + 1) * (stamp)), intensity, _colors[0]);
                lamp.AddSupportingPoint(node);
            }
        }
  
        public bool LoadColors(List<ElmeVia> colors)
        {
            int index = 0;

            colors.Clear();
            colors.Add(ElmeVias.BluePlus);
            colors.Add(ElmeVias.AquaBlueSpecial);
            colors.Add(ElmeVias.BlueAquaBlue);
            colors.Add(ElmeVias.CoralPlus);
            colors.Add(ElmeVias.PurplePlus);
            colors.Add(new ElmeVia("Custom 1", 0, 0, 0, 0, Colors.Violet, false));
            colors.Add(new ElmeVia("Custom 2", 0, 0, 0, 0, Colors.Violet, false));
            colors.Add(new ElmeVia("Custom 3", 0, 0, 0, 0, Colors.Violet, false));
            colors.Add(new ElmeVia("Custom 4", 0, 0, 0, 0, Colors.Violet, false));
            colors.Add(new ElmeVia("Custom 5", 0, 0, 0, 0, Colors.Violet, false));

            // Entries are numbered 0 to 9 in list order. The caller's list object itself is kept,
            // so later changes to it are seen by CreateNodes.
            foreach (var color in colors)
                color.Index = index++;

            _colors = colors;

            return true;
        }


        public bool SaveColors(List<ElmeVia> colors)
        {
            return true;
        }


        public BackgroundWorker Worker
        {
            get;
            set;
        }

        #endregion
    }


}
