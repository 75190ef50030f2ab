using System;
using System.ComponentModel;
using System.Windows.Media;
using TelviTix.Diagram;

namespace TelviTix.Device
{
    /// <summary>
    /// One supporting point of a lamp's day schedule: a time of day, an intensity in percent and
    /// a colour mix. The diagram shows it with the time as X and the intensity as Y.
    /// </summary>
    public class Node : INode
    {
        protected int _timestamp;
        protected double _intensity;
        protected ElmeVia _elmeVia;
        protected Lamp _parent;

        public event PropertyChangedEventHandler PropertyChanged;

        public Node()
        {
        }

        public Node(int timestamp, double intensity, ElmeVia color)
        {
            _timestamp = timestamp;
            _intensity = intensity;
            _elmeVia = color;
        }

        /// <summary>
        /// Seconds since midnight.
        /// </summary>
        public int Timestamp
        {
            get { return _timestamp; }
            set
            {
                _timestamp = value;
                OnPropertyChanged("Timestamp");
            }
        }

        /// <summary>
        /// Intensity in percent, 0 to 100.
        /// </summary>
        public double Intensity
        {
            get { return _intensity; }
            set
            {
                _intensity = value;
                OnPropertyChanged("Intensity");
            }
        }

        public ElmeVia ElmeVia
        {
            get { return _elmeVia; }
            set
            {
                _elmeVia = value;
                OnPropertyChanged("ElmeVia");
            }
        }

        /// <summary>
        /// The lamp that holds this point; set by Lamp.AddSupportingPoint.
        /// </summary>
        public Lamp Parent
        {
            get { return _parent; }
            set { _parent = value; }
        }

        /// <summary>
        /// Full hours of the timestamp, as the unit stores them.
        /// </summary>
        public byte Hour
        {
            get { return (byte)(_timestamp / 3600); }
        }

        /// <summary>
        /// Minutes of the timestamp within its hour.
        /// </summary>
        public byte Minutes
        {
            get { return (byte)(_timestamp / 60 % 60); }
        }

        #region INode Members

        public int X
        {
            get { return Timestamp; }
            set { Timestamp = value; }
        }

        public double Y
        {
            get { return Intensity; }
            set { Intensity = value; }
        }

        /// <summary>
        /// The swatch colour of the node's colour mix.
        /// </summary>
        public Brush Color
        {
            get { return new SolidColorBrush(_elmeVia.RgbColor); }
            set
            {
                _elmeVia.RgbColor = ((SolidColorBrush)value).Color;
                OnPropertyChanged("Color");
            }
        }

        public string TooltipText
        {
            get
            {
                return string.Format("{0:hh\\:mm}  {1:0} %  {2}", TimeSpan.FromSeconds(_timestamp), _intensity, _elmeVia.Name);
            }
        }

        #endregion

        protected void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
