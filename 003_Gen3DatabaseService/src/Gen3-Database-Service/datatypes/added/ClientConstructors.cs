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
            BottleTypeInfo = new BottleTypeInfo() { Type = bct, Name = bct.ToString() };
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
    }

    public partial class FileMetaData
    {
        public FileMetaData()
        {
        }
    }
}
