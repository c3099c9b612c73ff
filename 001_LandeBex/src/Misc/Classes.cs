/*
 * Small WPF and OxyPlot helpers for the app's views and models, mostly independent of one another.
 * They include a ListView behavior for click-to-toggle single selection, a toggle button that only
 * bindings can check, a style selector keyed on message status, a numeric validation rule and a
 * reflection lookup of routed event handlers. The rest are a draggable plot point that selects and
 * moves an equalizer filter, XML save and load helpers with a wrapper that records an Output's
 * concrete type, and a routing-matrix cell that sends a message to the device whenever it is set.
 */
using LandeBex.Models;
using LandeBex.ViewModels;
using MathNet.Numerics;
using Microsoft.Win32;
using OxyPlot;
using OxyPlot.Annotations;
using OxyPlot.Series;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Management;
using System.Numerics;
using System.Reflection;
using System.Runtime.Serialization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Effects;
using System.Xml;
using System.Xml.Serialization;
using SelectionMode = System.Windows.Controls.SelectionMode;
using UIElement = System.Windows.UIElement;

namespace LandeBex.Misc {
    /// <summary>
    /// Attached behavior: setting ClickSelection to true on a ListView switches it to Multiple mode
    /// and hooks OnSelectionChanged, which trims the selection back to the newly clicked item, so a
    /// click selects one item and a second click on that item deselects it.
    /// </summary>
    public static class ListViewSelectionBehavior {

        public static bool GetClickSelection(DependencyObject obj) {
            return (bool)obj.GetValue(ClickSelectionProperty);
        }

        public static void SetClickSelection(DependencyObject obj, bool value) {
            obj.SetValue(ClickSelectionProperty,value);
        }
        /// <summary>
        /// Defaults to false; the change callback runs only when the value actually changes, so
        /// setting true twice does not attach the handler twice.
        /// </summary>
        public static readonly DependencyProperty ClickSelectionProperty =
            DependencyProperty.RegisterAttached("ClickSelection",
            typeof(bool), typeof(ListViewSelectionBehavior), new UIPropertyMetadata(false, OnClickSelectionChanged));
        private static void OnClickSelectionChanged(DependencyObject dpo,
            DependencyPropertyChangedEventArgs e) {
            // Targets that are not a ListView are ignored.
            ListView sel = dpo as ListView;
            if (null != sel) {
                // Turning the property off only detaches the handler; SelectionMode is left as it
                // is.
                if ((bool)e.NewValue) {
                    //enable multiple selection    
                    sel.SelectionMode = SelectionMode.Multiple;
                    //register for the SelectionChange event
                    sel.SelectionChanged += OnSelectionChanged;
                }
                else {
                    //unregister for SelectionChange event
                    sel.SelectionChanged -= OnSelectionChanged;
                }
            }
        }
        /// <summary>
        /// Example: A and B are selected and the user clicks C, so AddedItems holds C and A and B
        /// are removed. Those removals raise SelectionChanged again with no added items, which the
        /// Count check turns into a no-op.
        /// </summary>
        private static void OnSelectionChanged(object sender, SelectionChangedEventArgs e) {
            if (e.AddedItems.Count > 0) {
                ListView sel = sender as ListView;
                // If several items are added at once, only the first is kept.
                Object selectedItem = e.AddedItems[0];
                //copy to a temp array to enumerate the collection
                //otherwise we'll see an exception
                ArrayList tmp = new ArrayList(sel.SelectedItems);
                foreach (Object o in tmp) {
                    //remove all the items except the currently selected
                    if (o != selectedItem)
                        sel.SelectedItems.Remove(o);
                }
            }
        }
    }
    /// <summary>
    /// ToggleButton's click calls OnToggle to flip IsChecked; with it empty, clicks still raise
    /// Click and run any Command, but the checked state changes only through bindings or code.
    /// </summary>
    public class LockableToggleButton : System.Windows.Controls.Primitives.ToggleButton {
        protected override void OnToggle() {
            // Don't change the Checked - allow only binding to alter it
        }
    }
    /// <summary>
    /// Picks one of three styles from a Message item's Status; any other status falls back to the
    /// base selector.
    /// </summary>
    public class MessageStatusSelector : StyleSelector {
        public Style SentItemStyle { get; set; }
        public Style ReceivedItemStyle { get; set; }
        public Style ErrorItemStyle { get; set; }

        public override Style SelectStyle(object item, DependencyObject container) {
            // The selector expects every item to be a Message.
            switch ((item as Message).Status) {
                case Message.MessageStatus.sent:
                    return (this.SentItemStyle);
                case Message.MessageStatus.received:
                    return (this.ReceivedItemStyle);
                case Message.MessageStatus.error:
                    return (this.ErrorItemStyle);
                default:
                    return (base.SelectStyle(item, container));
            }
        }
    }


    [Serializable]
    public class MyBindingList<T> : SortableBindingList<T> where T : class {
        /// <summary>
        /// Runs after the formatter has rebuilt the list.
        /// </summary>
        [OnDeserialized]
        private void OnDeserialized(StreamingContext context) {
            // Iterating a copy is needed because SetItem writes into Items, and enumerating a List
            // while it changes throws.
            List<T> temp = new List<T>(Items);
            int index = 0;
            // Writing each element back to its own index sends it through SetItem, so the base
            // list's per-item set handling runs for every restored element.
            foreach (T tmp in temp)
                SetItem(index++, tmp);
        }
    }
    /// <summary>
    /// Accepts any text double.TryParse can read in the current culture and rejects the rest with
    /// an error message; the value is cast to String, so only string input is expected.
    /// </summary>
    public class QualityFactorValidationRule : ValidationRule {
        public override ValidationResult Validate(object value, System.Globalization.CultureInfo cultureInfo) {
            double qq;
            if(Double.TryParse((String)value,out qq))
                return new ValidationResult(true,null);
            return new ValidationResult(false,"Fehler!");
        }
    }
    public class RemoveEventHandlers {
        /// <summary>
        /// Reads the handlers of one routed event by reflecting into UIElement's non-public
        /// EventHandlersStore and calling its GetRoutedEventHandlers.
        /// </summary>
        public static RoutedEventHandlerInfo[] GetRoutedEventHandlers( UIElement element, RoutedEvent routedEvent ) {
            // Get the EventHandlersStore instance which holds event handlers for the specified element.   
            PropertyInfo propertyInfo = typeof( UIElement ).GetProperty( "EventHandlersStore", BindingFlags.Instance | BindingFlags.NonPublic );
            object eventHandlersStore = propertyInfo.GetValue( element, null );

            // An element without a handler store yields null rather than an empty array.
            if( eventHandlersStore == null )
                return null;

            // Invoke the GetRoutedEventHandlers method on the EventHandlersStore instance for the specified element.   
            MethodInfo methodInfo = eventHandlersStore.GetType().GetMethod( "GetRoutedEventHandlers", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic );
            return (RoutedEventHandlerInfo[])methodInfo.Invoke( eventHandlersStore, new object[] { routedEvent } );
        }
    }

    /// <summary>
    /// A plot point bound to one Filter. Pressing it (left mouse or touch) makes that filter the
    /// EqualizerViewModel's selected one, and dragging moves the point by the pointer's movement in
    /// data coordinates and asks the filter to refresh its annotation.
    /// </summary>
    public class SelectablePointAnnotation : PointAnnotation {

        private Filter filter;
        private EqualizerViewModel equalizerViewModel;
        public Filter Filter {
            get { return filter; }
            set {
                filter = value;
            }
        }

        public SelectablePointAnnotation(Filter f, EqualizerViewModel equalizerViewModel) {
            this.filter = f;
            this.equalizerViewModel = equalizerViewModel;
            MouseDown += SelectablePointAnnotation_MouseDown;
            MouseMove += SelectablePointAnnotation_MouseMove;
            MouseUp += SelectablePointAnnotation_MouseUp;
            TouchStarted += SelectablePointAnnotation_TouchStarted;
            TouchDelta += SelectablePointAnnotation_TouchDelta;
            TouchCompleted += SelectablePointAnnotation_TouchCompleted;
        }

        /// <summary>
        /// Previous pointer position in axis units; press sets it and each move advances it, so
        /// moves are applied incrementally.
        /// </summary>
        private OxyPlot.DataPoint lastPoint = OxyPlot.DataPoint.Undefined;
        private OxyPlot.OxyColor originalColor = OxyPlot.OxyColors.White;

        void SelectablePointAnnotation_TouchCompleted(object sender, OxyPlot.OxyTouchEventArgs e) {
        }

        void SelectablePointAnnotation_TouchDelta(object sender, OxyPlot.OxyTouchEventArgs e) {
            // Example: lastPoint is (1000, 2) and the pointer now maps to (1150, 3.5), so X grows
            // by 150 and Y by 1.5 and the point keeps its offset from the pointer instead of
            // snapping to it.
            var pos = InverseTransform(e.Position);
            var dx = pos.X - lastPoint.X;
            var dy = pos.Y - lastPoint.Y;
            X += dx;
            Y += dy;
            filter.refreshAnnotation();
            lastPoint = pos;
            // InvalidatePlot(false) redraws without updating series data.
            PlotModel.InvalidatePlot(false);
            e.Handled = true;
        }

        void SelectablePointAnnotation_TouchStarted(object sender, OxyPlot.OxyTouchEventArgs e) {
            equalizerViewModel.SelectedFilter = filter;
            lastPoint = InverseTransform(e.Position);
            PlotModel.InvalidatePlot(false);
            e.Handled = true;
        }

        void SelectablePointAnnotation_MouseUp(object sender, OxyPlot.OxyMouseEventArgs e) {
        }

        /// <summary>
        /// Same steps as TouchDelta, driven by the mouse.
        /// </summary>
        void SelectablePointAnnotation_MouseMove(object sender, OxyPlot.OxyMouseEventArgs e) {
            var pos = InverseTransform(e.Position);
            var dx = pos.X - lastPoint.X;
            var dy = pos.Y - lastPoint.Y;
            X += dx;
            Y += dy;
            filter.refreshAnnotation();
            lastPoint = pos;
            PlotModel.InvalidatePlot(false);
            e.Handled = true;
        }

        void SelectablePointAnnotation_MouseDown(object sender, OxyPlot.OxyMouseDownEventArgs e) {
            // Only the left button selects; other buttons leave the event unhandled.
            if (e.ChangedButton != OxyMouseButton.Left)
                return;
            equalizerViewModel.SelectedFilter = filter;
            lastPoint = InverseTransform(e.Position);
            PlotModel.InvalidatePlot(false);
            // Marking the event handled keeps the press from reaching the plot's default handling.
            e.Handled = true;
        }
    }
    public class Serializer {
        /// <summary>
        /// Serializes with an XmlSerializer for the object's runtime type into memory, loads the
        /// result into an XmlDocument and saves it to fileName, replacing any existing file; a null
        /// object writes nothing.
        /// </summary>
        public static void SerializeObject<T>(T serializableObject, string fileName) {
            if(serializableObject==null)
                return;
            XmlDocument doc = new XmlDocument();
            XmlSerializer xmlSerializer = new XmlSerializer(serializableObject.GetType());
            using(MemoryStream stream = new MemoryStream()) {
                xmlSerializer.Serialize(stream,serializableObject);
                // Serialize leaves the stream at its end, so it must be rewound before Load can
                // read it.
                stream.Position=0;
                doc.Load(stream);
                doc.Save(fileName);
                stream.Close();
            }
        }
        /// <summary>
        /// Deserializes an xml file into an object
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="fileName">The file path of the xml file.</param>
        /// <returns>Returns an object from the xml file</returns>
        public static T DeSerializeObject<T>(string fileName) {
            // A null or empty name returns default(T) without touching the disk; a missing or
            // malformed file makes Load throw.
            if(string.IsNullOrEmpty(fileName))
                return default(T);

            T objectOut = default(T);
            String loadFilePath = string.Empty;
            XmlDocument xmlDocument = new XmlDocument();
            // With XmlResolver cleared on both the document and the reader, external DTDs and
            // entities are not fetched.
            xmlDocument.XmlResolver = null;
            xmlDocument.Load(fileName);
            using(StringReader reader = new StringReader(xmlDocument.OuterXml)) {
                // Uses typeof(T), so the file's root must match T, unlike SerializeObject, which
                // uses the runtime type.
                XmlSerializer xmlSerializer = new XmlSerializer(typeof(T));
                using(XmlReader xmlReader = new XmlTextReader(reader) { XmlResolver = null }) {
                    objectOut = (T)xmlSerializer.Deserialize(xmlReader);
                    xmlReader.Close();
                }
                reader.Close();
            }
            return objectOut;
        }
    }
    /// <summary>
    /// Immutable event data pairing an EventType with serial port names; the array is kept as
    /// passed, not copied.
    /// </summary>
    public class PortsChangedArgs : EventArgs {
        private readonly EventType _eventType;
        private readonly string[] _serialPorts;

        public PortsChangedArgs(EventType eventType, string[] serialPorts) {
            _eventType = eventType;
            _serialPorts = serialPorts;
        }
        public String[] SerialPorts {
            get { return _serialPorts; }
        }
        public EventType EventType {
            get { return _eventType; }
        }
    }
    /// <summary>
    /// Lets XmlSerializer round-trip an Output whose concrete subclass is known only at run time.
    /// WriteXml records the runtime type name in a "type" attribute and nests the object serialized
    /// as that type. ReadXml resolves that name and deserializes the nested element with it.
    /// </summary>
    public class SpecialSerializer : IXmlSerializable {
        private Output parameters;

        /// <summary>
        /// The two implicit conversions map null to null and otherwise wrap or unwrap, so an Output
        /// can be assigned where a SpecialSerializer is expected and back.
        /// </summary>
        public static implicit operator SpecialSerializer(Models.Output p) {
            if(p==null)
                return null;

            return new SpecialSerializer(p);
        }
        public static implicit operator Models.Output(SpecialSerializer p) {
            if(p==null)
                return null;

            return p.Parameters;
        }

        /// <summary>
        /// XmlSerializer needs this constructor to create the instance before calling ReadXml.
        /// </summary>
        public SpecialSerializer() {
        }
        public SpecialSerializer(Output parameters) {
            this.parameters=parameters;
        }
        public Output Parameters {
            get { return parameters; }
        }
        public System.Xml.Schema.XmlSchema GetSchema() {
            return null;
        }
        public void ReadXml(System.Xml.XmlReader reader) {
            // Type.ToString gives the namespace-qualified name without an assembly, and
            // Type.GetType resolves such a name only from the calling assembly or the core
            // library.
            var type = Type.GetType(reader.GetAttribute("type"));
            // The attribute must be read before ReadStartElement moves past the wrapper's start
            // tag; ReadEndElement then consumes the wrapper's end tag.
            reader.ReadStartElement();
            parameters=(Output)new XmlSerializer(type).Deserialize(reader);
            reader.ReadEndElement();
        }
        public void WriteXml(System.Xml.XmlWriter writer) {
            // The attribute is written before the child element, because attributes must precede
            // element content.
            writer.WriteAttributeString("type",parameters.GetType().ToString());
            new XmlSerializer(parameters.GetType()).Serialize(writer,parameters);
        }
    }
    /// <summary>
    /// Binary-serializable boolean cell for one input/output pair of a MultiPreset's routing
    /// matrix.
    /// </summary>
    [Serializable]
    public class BooleanWrapper : INotifyPropertyChanged {
        public BooleanWrapper(bool val, MultiPreset preset, int inputNumber, int outputNumber) {
            this.val=val;
            this.preset=preset;
            this.inputNumber=inputNumber;
            this.outputNumber=outputNumber;
        }

        private bool val;
        private int inputNumber;
        private int outputNumber;

        /// <summary>
        /// Keeps subscribers out of the serialized object graph.
        /// </summary>
        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;

        public bool Val {
            get {
                return val;
            }
            // Every assignment, even one that does not change the value, raises Val and sends a
            // changeRoutingMatrix message with {inputNumber, outputNumber} and {val} through
            // preset.Parent. The preset and its Parent must therefore be set first.
            set {
                val=value;
                OnPropertyChanged("Val");
                Message msg = new Message(Message.MessageType.changeRoutingMatrix,new object[] { inputNumber,outputNumber },new object[] { val });
                preset.Parent.sendMessage(msg);
            }
        }

        private MultiPreset preset;
        public MultiPreset Preset {
            get { return preset; }
            // Changing Preset sends nothing to the device; only Val does.
            set { preset=value; OnPropertyChanged("Preset"); }
        }
        protected void OnPropertyChanged(string propertyName) {
            // Copying to a local means a subscriber removed between the check and the call cannot
            // cause a null invocation.
            var handler = PropertyChanged;
            if(handler!=null) {
                handler(this,new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
