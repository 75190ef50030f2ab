using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Media;
using TelviTix.Diagram;

namespace TelviTix.Device
{
    /// <summary>
    /// One output of the unit, an LED module or a T5 channel, with its day schedule of supporting
    /// points. The diagram draws it as a line.
    /// </summary>
    public class Lamp : ILine
    {
        public enum Types
        {
            LED,
            T5
        }

        protected const int SecondsPerDay = 86400;

        protected Types _type;
        protected string _name = "";
        protected int _address;
        protected List<Node> _supportingPoints = new List<Node>();
        protected bool _isPreviewMode;
        protected bool _isVisible = true;
        protected Brush _lineColor;
        protected double _lastTemprature;

        public event PropertyChangedEventHandler PropertyChanged;

        public Lamp(Types type)
        {
            _type = type;
        }

        /// <summary>
        /// Copies type, name, address and the points; the copied points keep the same colour
        /// objects, since files refer to a colour by its index in the colour list.
        /// </summary>
        public Lamp(Lamp lamp)
            : this(lamp.Type)
        {
            _name = lamp.Name;
            _address = lamp.Address;

            foreach (Node node in lamp.SupportingPoints)
            {
                AddSupportingPoint(new Node(node.Timestamp, node.Intensity, node.ElmeVia));
            }
        }

        public Types Type
        {
            get { return _type; }
        }

        public string Name
        {
            get { return _name; }
            set { _name = value; }
        }

        public int Address
        {
            get { return _address; }
            set { _address = value; }
        }

        /// <summary>
        /// The points in time order.
        /// </summary>
        public List<Node> SupportingPoints
        {
            get { return _supportingPoints; }
        }

        /// <summary>
        /// The same list as SupportingPoints.
        /// </summary>
        public List<Node> Nodes
        {
            get { return _supportingPoints; }
        }

        /// <summary>
        /// While set, preview colours are sent to this lamp; otherwise it gets zero.
        /// </summary>
        public bool IsPreviewMode
        {
            get { return _isPreviewMode; }
            set
            {
                if (_isPreviewMode != value)
                {
                    _isPreviewMode = value;
                    OnPropertyChanged("IsPreviewMode");
                }
            }
        }

        /// <summary>
        /// Last temperature reported by the unit in °C; 0 while none has come.
        /// </summary>
        public double LastTemprature
        {
            get { return _lastTemprature; }
            set
            {
                _lastTemprature = value;
                OnPropertyChanged("Temprature");
            }
        }

        /// <summary>
        /// The last temperature as display text, empty while none has come.
        /// </summary>
        public string Temprature
        {
            get { return _lastTemprature == 0 ? "" : _lastTemprature.ToString("0.0"); }
        }

        public void AddSupportingPoint(Node node)
        {
            node.Parent = this;
            _supportingPoints.Add(node);
        }

        /// <summary>
        /// The colour the lamp shows at that second of the day: a linear fade between the point at
        /// or before it and the next one, wrapping from the last point of the day to the first.
        /// </summary>
        public ElmeVia GetElmeViaByTimestamp(int seconds)
        {
            if (_supportingPoints.Count == 0)
            {
                return ElmeVias.Off;
            }

            int time = (seconds % SecondsPerDay + SecondsPerDay) % SecondsPerDay;
            int index = _supportingPoints.FindLastIndex(n => n.Timestamp <= time);

            // Before the first point of the day the fade from the last point goes on.
            Node from = _supportingPoints[index < 0 ? _supportingPoints.Count - 1 : index];
            Node to = _supportingPoints[(index + 1) % _supportingPoints.Count];

            int span = (to.Timestamp - from.Timestamp + SecondsPerDay) % SecondsPerDay;
            int elapsed = (time - from.Timestamp + SecondsPerDay) % SecondsPerDay;
            double fraction = span == 0 ? 0 : (double)elapsed / span;

            ElmeVia start = from.ElmeVia.GetByIntensity(from.Intensity);
            ElmeVia end = to.ElmeVia.GetByIntensity(to.Intensity);
            ElmeVia color = start.Clone();

            for (int i = 0; i < color.Channels.Length; i++)
            {
                color.Channels[i] = (int)Math.Round(start.Channels[i] + (end.Channels[i] - start.Channels[i]) * fraction);
            }

            return color;
        }

        #region ILine Members

        /// <summary>
        /// The lamp's own points, so the diagram edits them in place.
        /// </summary>
        List<INode> ILine.Nodes
        {
            get { return _supportingPoints.Cast<INode>().ToList(); }
            set
            {
                _supportingPoints.Clear();

                foreach (Node node in value)
                {
                    AddSupportingPoint(node);
                }
            }
        }

        public bool IsVisible
        {
            get { return _isVisible; }
            set
            {
                _isVisible = value;
                OnPropertyChanged("IsVisible");
            }
        }

        public Brush LineColor
        {
            get { return _lineColor; }
            set
            {
                _lineColor = value;
                OnPropertyChanged("LineColor");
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
