/*
 * Loads the visualization panel's device palette from Config\Devices.xml under the working
 * directory. It deserializes the file into a list of BuildingSystemView groups once, in the
 * constructor, and exposes the list read-only. When the file cannot be read or holds no groups, a
 * built-in default list is used instead and written back to that path, so the next start finds it.
 * Each device panel lets the user drag its data context out as a copy.
 */
using BMS;
using BMS.Devices;
using BMS.Enum;
using BMS.Systems;
using Logger.Logging;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Xml.Serialization;
using System.Windows.Controls;
using System.Windows;
using System.Windows.Input;

namespace UserControls.VizualizationPanel.Controls
{
    /// <summary>
    /// Interaction logic for Toolbox.xaml
    /// </summary>
    public partial class Toolbox : UserControl
    {

        /// <summary>
        /// Set once in the constructor and not replaced afterwards; the read-only wrapper blocks
        /// adding or removing groups, but the groups themselves stay mutable.
        /// </summary>
        private readonly ReadOnlyCollection<BuildingSystemView> serializedData;

        public ReadOnlyCollection<BuildingSystemView> SerializedData
        {
            get { return serializedData; }
        }


        public Toolbox()
        {
            InitializeComponent();

            // Fill data in constructor
            serializedData = this.FillData().AsReadOnly();
        }

        private List<BuildingSystemView> FillData()
        {
            List<BuildingSystemView> data = new List<BuildingSystemView>();

            // Resolved against the current working directory, not the executable's folder, so
            // starting the program from another directory reads or creates a different file.
            string filePath = Path.Combine(Directory.GetCurrentDirectory(), "Config\\Devices.xml");
            XmlSerializer serializer = new XmlSerializer(typeof(List<BuildingSystemView>));

            try
            {
                // FileMode.Open throws when the file is missing. The empty catch swallows that and
                // any deserialization error, leaving data as the initial empty list so the finally
                // block supplies defaults.
                using (FileStream fs = new FileStream(filePath, FileMode.Open))
                {
                    data = (List<BuildingSystemView>)serializer.Deserialize(fs);
                }
            }
            catch
            {

            }
            finally
            {
                try
                {
                    // Covers both a failed read, which leaves the initial empty list, and a file
                    // that deserializes to null or to no groups.
                    if (data == null || data.Count == 0)
                    {
                        data = CreateDefaultToolboxList();
                        using (FileStream fs = new FileStream(filePath, FileMode.OpenOrCreate))
                        {
                            // Writing the defaults back means later starts read them from disk,
                            // and the file can then be edited to change the palette.
                            serializer.Serialize(fs, data);
                        }
                    }
                }
                catch (Exception ex)
                {
                    // A failure here is only logged; if the defaults were already built, data
                    // still holds them, so the toolbox is populated for this run.
                    Log.Write(LogLevel.ERROR, string.Format("Some error occured during serialization of toolbox list. Exception message: {0}", ex.Message));
                }
            }

            return data;
        }

        /// <summary>
        /// Only the electric and load groups are added to the result. The load group holds four
        /// Average and four High priority consumers.
        /// </summary>
        private static List<BuildingSystemView> CreateDefaultToolboxList()
        {
            List<BuildingSystemView> baseList = new List<BuildingSystemView>();
            BuildingSystemView fireAlarm = new BuildingSystemView() { Name = "Fire Alarm Devices" };

            BuildingSystemView electric = new BuildingSystemView() { Name = "Electric System Devices" };
            electric.Devices.Add(new GenSet("GEP 200", "Caterpillar Gen-set", 160, typeof(ElectricSystem).Name, 20));
            electric.Devices.Add(new PowerGrid("Transformator", "Transformator", 250, typeof(ElectricSystem).Name, 0));

            BuildingSystemView hvac = new BuildingSystemView() { Name = "HVAC Devices" };

            // The consumers' third constructor arguments sum to 105 for the Average ones
            // (45+20+25+15) and 235 for the High ones (35+20+100+80), 340 in all.
            BuildingSystemView loads = new BuildingSystemView() { Name = "Load Devices" };

            //Consumers
            loads.Devices.Add(new PowerConsumer("X1", "Load  kW", 45, typeof(LoadSystem).Name, SupplyPriority.Average));
            loads.Devices.Add(new PowerConsumer("X2", "Load  kW", 20, typeof(LoadSystem).Name, SupplyPriority.Average));
            loads.Devices.Add(new PowerConsumer("X3", "Load  kW", 25, typeof(LoadSystem).Name, SupplyPriority.Average));
            loads.Devices.Add(new PowerConsumer("X4", "Load  kW", 15, typeof(LoadSystem).Name, SupplyPriority.Average));
            loads.Devices.Add(new PowerConsumer("Y1", "Load  kW", 35, typeof(LoadSystem).Name, SupplyPriority.High));
            loads.Devices.Add(new PowerConsumer("Y2", "Load  kW", 20, typeof(LoadSystem).Name, SupplyPriority.High));
            loads.Devices.Add(new PowerConsumer("Y3", "Load  kW", 100, typeof(LoadSystem).Name, SupplyPriority.High));
            loads.Devices.Add(new PowerConsumer("Y4", "Load  kW", 80, typeof(LoadSystem).Name, SupplyPriority.High));

            // Group order here is the order in the returned list and in the XML written from it:
            // electric first, then loads.
            baseList.Add(electric);
            baseList.Add(loads);

            return baseList;
        }


        private void spDevice_MouseMove(object sender, MouseEventArgs e)
        {
            StackPanel sp = sender as StackPanel;

            // A drag starts only for a StackPanel sender while the left button is held; any other
            // sender is ignored.
            if (sp != null && e.LeftButton == MouseButtonState.Pressed)
            {
                // DoDragDrop blocks until the drop ends; the payload is whatever item the panel is
                // bound to, and only a copy effect is offered.
                DragDrop.DoDragDrop(sp, sp.DataContext, DragDropEffects.Copy);
            }
        }
    }
}
