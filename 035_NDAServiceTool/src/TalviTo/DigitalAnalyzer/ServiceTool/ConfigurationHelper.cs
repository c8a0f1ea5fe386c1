/*
 * Fills Windows Forms combo boxes with text choices for a configuration editor: the member names
 * of an enum type, "true" and "false", or an inclusive range of integers. Each fill method clears
 * the box first, so calling it again replaces the items instead of appending to them. The named
 * helpers only pass a fixed enum type or fixed bounds on to Populate or PopulateIntegers.
 */
using System;
using System.Windows.Forms;

using TalviTo.DigitalAnalyzer.SC2;
using TalviTo.IO.Constants;


namespace TalviTo.DigitalAnalyzer.ServiceTool
{
    public static class ConfigurationHelper
    {
        public static void Populate(ComboBox comboBox, Type contentType)
        {
            comboBox.Items.Clear();

            // Enum.GetNames returns the names sorted by underlying value and throws
            // ArgumentException if contentType is not an enum type.
            foreach (string sType in Enum.GetNames( contentType ))
            {
                comboBox.Items.Add( sType );
            }
        }

        public static void PopulateBoolean(ComboBox comboBox)
        {
            comboBox.Items.Clear();

            comboBox.Items.Add( "true" );
            comboBox.Items.Add( "false" );
        }

        public static void PopulateIntegers(ComboBox comboBox, int iMin, int iMax)
        {
            comboBox.Items.Clear();

            // Both bounds are included, so the range 1 to 12 adds twelve items, "1" through "12".
            // If iMin is greater than iMax, the box is left empty.
            for (int i = iMin; i <= iMax; ++i)
            {
                comboBox.Items.Add( i.ToString() );
            }
        }

        public static void PopulateColors(ComboBox comboBox)
        {
            Populate( comboBox , typeof( ChannelColor ) );
        }

        public static void PopulateEmissionFilters(ComboBox comboBox)
        {
            Populate( comboBox , typeof( NANO_EMISSION_FILTER ) );
        }

        public static void PopulateExcitationFilters(ComboBox comboBox)
        {
            Populate( comboBox , typeof( NANO_EXCITATION_FILTER ) );
        }

        public static void PopulateLanes(ComboBox comboBox)
        {
            PopulateIntegers( comboBox , 1 , 12 );
        }

        public static void PopulateLEDColors(ComboBox comboBox)
        {
            Populate( comboBox , typeof( NANO_LED_COLOR ) );
        }

        public static void PopulateSlots(ComboBox comboBox)
        {
            PopulateIntegers( comboBox , 1 , 6 );
        }
    }
}
