/*
 * Models a color as four channel levels (red, blue, royal blue, white) plus a display RGB color, a
 * name, an index and a predefined flag. The levels live in one int array indexed by the
 * ChannelTypes value, and Device sends index i as channel i+1. Colors can be scaled by a
 * percentage, giving a new object, or normalized in place so the largest level reaches a target. A
 * shared RGB table is built lazily on first read.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media;
using TelviTix.ColorPicker;

namespace TelviTix.Device
{
    public class ElmeVia
    {
        protected int _index;
        protected bool _definedColor;

        /// <summary>
        /// The enum order fixes each channel's array slot: Red 0, Blue 1, RoyalBlue 2, White 3.
        /// </summary>
        public enum ChannelTypes
        {
            Red,
            Blue,
            RoyalBlue,
            White
        }

        public static Dictionary<int, Color> RgbColorTable
        {
            get
            {
                // The table is filled only while it is empty, giving 32 entries: fixed colors at
                // keys 0 to 4 and generated ones at 5 to 31.
                if (_rgbColors.Count == 0 )
                {
                    int max_index= 32;
                    int index = 0;
                    _rgbColors.Add(index++, Color.FromRgb(199, 191, 179));
                    _rgbColors.Add(index++, Color.FromRgb(199, 199, 199));
                    _rgbColors.Add(index++, Color.FromRgb(194, 199, 179));
                    _rgbColors.Add(index++, Color.FromRgb(122, 117, 110));
                    _rgbColors.Add(index++, Color.FromRgb(119, 122, 110));

                    index = 5;
                    for (; index < max_index; index++)
                    {
                        // h = 0.8 * index / 26, so it runs from about 0.154 at index 5 to about
                        // 0.954 at index 31.
                        double h = 0.8 * index / (max_index - 6) ;
                        _rgbColors.Add(index, SmallColorPicker.HsvToColor(h, 1, 1));
                    }
                }

                return _rgbColors;
            }
        }

        /// <summary>
        /// Shared by all instances and filled once by RgbColorTable.
        /// </summary>
        private static Dictionary<int, Color> _rgbColors= new Dictionary<int, Color>();
        protected Color _rgbColor=Colors.White;
        protected int[] _channels = new int[4];
        protected string _name="undefined";


        public ElmeVia()
        {
        }

        public ElmeVia(string name, int chnRed, int chnBlue, int chnRoyalBlue, int chnWhite, Color rgbColor, bool isDefinedColor)
        {
            this.Name = name;
            this.ChnRed = chnRed;
            this.ChnBlue = chnBlue;
            this.ChnRoyalBlue = chnRoyalBlue;
            this.ChnWhite = chnWhite;
            _definedColor = isDefinedColor;
            _rgbColor = rgbColor;
        }

        public ElmeVia(int chnRed, int chnBlue, int chnRoyalBlue, int chnWhite)
        {
            this.ChnRed = chnRed;
            this.ChnBlue = chnBlue;
            this.ChnRoyalBlue = chnRoyalBlue;
            this.ChnWhite = chnWhite;
        }

        public bool IsPredefinedColor
        {
            get { return _definedColor; }
            // The flag can be set but never cleared through this setter; once true it stays true.
            set { if (!_definedColor) { _definedColor = value; } }
        }

        public bool IsNormalize
        {
            get
            {
                bool check100 = true;

                // True as soon as any level is exactly 255, or when every level is zero. Examples:
                // [255,0,0,0] and [0,0,0,0] give true, [200,100,0,0] gives false.
                foreach (int channel in _channels)
                {
                    if(channel==255)
                    {
                        return true;
                    }

                    if(channel !=0)
                    {
                        check100 = false;
                    }
                }

                if(check100)
                {
                    return true;
                }

                return false;
            }
        }

        public Color RgbColor
        {
            get { return _rgbColor; }
            set { _rgbColor=value; }
        }

        public string Name
        {
            get { return _name; }
            set { _name = value; }
        }

        public int Index
        {
            get { return _index; }
            set { _index = value; }
        }


        public int[] Channels
        {
            get
            {
                // Returns the live array, so writes through it change this color directly.
                return _channels;
            }
        }

        public int ChnRed
        {
            get { return GetChannel(ChannelTypes.Red); }
            set { SetChannel(value, ChannelTypes.Red); }
        }

        public int ChnBlue
        {
            get { return GetChannel(ChannelTypes.Blue); }
            set { SetChannel(value, ChannelTypes.Blue); }
        }

        public int ChnRoyalBlue
        {
            get { return GetChannel(ChannelTypes.RoyalBlue); }
            set { SetChannel(value, ChannelTypes.RoyalBlue); }
        }

        public int ChnWhite
        {
            get { return GetChannel(ChannelTypes.White); }
            set { SetChannel(value, ChannelTypes.White); }
        }

        protected void SetChannel(int value, ChannelTypes type)
        {
            if(_channels[(int)type] != value)
            {
                _channels[(int)type] = value;
            }
        }
                
        public int GetChannel(ChannelTypes type, double intensity)
        {
            // The intensity is a percentage: 200 at 50 gives 100. Math.Round rounds halves to
            // even, so 5 at 50 gives 2.5, which becomes 2.
            return (int)Math.Round(_channels[(int)type] / 100.0 * intensity, 0);
        }

        public ElmeVia GetByIntensity(double intensity)
        {
            // Builds a new color; this instance is left unchanged.
            return new ElmeVia(Name, GetChannel(ChannelTypes.Red, intensity), GetChannel(ChannelTypes.Blue, intensity), GetChannel(ChannelTypes.RoyalBlue, intensity), GetChannel(ChannelTypes.White, intensity), RgbColor, IsPredefinedColor);
        }

        protected int GetChannel(ChannelTypes type)
        {
                return _channels[(int)type];
        }

        public void Normalize()
        {
            Normalize(255);
        }

        public void Normalize(int max)
        {
            int currmax = 0;
            double new_max = max;

            foreach (int value in this.Channels)
            {
                if( value > currmax)
                {
                    currmax = value;
                }
            }

            // An all-zero color divides by 255 instead of zero, so it stays all zero.
            if(currmax==0)
            {
                currmax = 255;
            }

            for (int i = 0; i < _channels.Count(); i++)
            {
                // Scales each level by level/currmax. Example: [100,50,0,0] with max 255 gives 255
                // and 127.5, which rounds to even as 128.
                _channels[i] = (int)Math.Round(new_max * (((_channels[i] * 100.0) / currmax) / 100.0));
            }
        }

        public ElmeVia Clone()
        {
            // The constructor copies the levels into the new object's own array; Index is not
            // passed and stays 0.
            return new ElmeVia(Name, ChnRed, ChnBlue, ChnRoyalBlue, ChnWhite, RgbColor, IsPredefinedColor);
        }
    }
}
