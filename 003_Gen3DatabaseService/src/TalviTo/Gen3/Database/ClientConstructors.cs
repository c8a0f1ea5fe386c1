namespace TalviTo.Gen3.Database
{
    // Constructors the client side (DatabaseProvider) builds these contracts with.
    public partial class BottleMonitor
    {
        public BottleMonitor()
        {
        }

        public BottleMonitor(BottleClassType bct)
        {
            // Name is the enum member name, or the number as text for a value the enum does not
            // define.
            BottleTypeInfo = new BottleTypeInfo() { Type = bct, Name = bct.ToString() };
        }

        // A copy of the monitor's values (kept before a change, to log old and new)
        public BottleMonitor(BottleMonitor bm)
        {
            // Copies every public property by reflection, and nested objects stay shared with bm.
            // A null bm throws, and adding a property without a setter makes SetValue throw.
            foreach (var p in typeof(BottleMonitor).GetProperties())
            {
                p.SetValue(this, p.GetValue(bm));
            }
        }
    }

    public partial class Consumable
    {
        public Consumable()
        {
        }

        public Consumable(string barcode, ConsumableClassType cct)
        {
            Barcode = barcode;
            TypeInfo = new ConsumableType() { DisposableType = cct };
        }

        public Consumable(string barcode, ConsumableType typeInfo)
        {
            Barcode = barcode;
            TypeInfo = typeInfo;
        }
    }

    public partial class FileMetaData
    {
        public FileMetaData()
        {
        }
    }
}
