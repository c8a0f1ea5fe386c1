// Stand-in for Telerik.Web.UI (Telerik UI for ASP.NET AJAX): the text box, combo box, list box and list view the pages name, done with plain HTML controls.
using System.Collections.Generic;
using System.Linq;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace Telerik.Web.UI
{
    public enum SelectionOnFocus { None, CaretToBeginning, CaretToEnd, SelectAll }

    // a text box; SelectAll selects its text when it takes the focus
    public class RadTextBox : TextBox
    {
        public SelectionOnFocus SelectionOnFocus
        {
            get { return (SelectionOnFocus)(ViewState["SelectionOnFocus"] ?? SelectionOnFocus.None); }
            set { ViewState["SelectionOnFocus"] = value; }
        }

        protected override void AddAttributesToRender(HtmlTextWriter writer)
        {
            base.AddAttributesToRender(writer);
            if (SelectionOnFocus == SelectionOnFocus.SelectAll)
                writer.AddAttribute("onfocus", "this.select();");
        }
    }

    // a drop-down list; its items (bound from a data source) each with its place in the list (the page parser is
    // told of no default Items property: the new Items would be ambiguous to its look-up)
    [ParseChildren(true)]
    public class RadComboBox : DropDownList
    {
        public new RadComboBoxItemCollection Items { get { return new RadComboBoxItemCollection(base.Items); } }
    }

    public class RadComboBoxItemCollection : IEnumerable<RadComboBoxItem>
    {
        readonly ListItemCollection items;

        public RadComboBoxItemCollection(ListItemCollection items) { this.items = items; }

        public RadComboBoxItem this[int index] { get { return new RadComboBoxItem(items[index], index); } }

        public void Clear() { items.Clear(); }

        public IEnumerator<RadComboBoxItem> GetEnumerator()
        {
            for (int i = 0; i < items.Count; i++)
                yield return this[i];
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    // an item of a drop-down list: its ListItem and its place in the list
    public class RadComboBoxItem
    {
        readonly ListItem item;

        public RadComboBoxItem(ListItem item, int index) { this.item = item; Index = index; }

        public int Index { get; private set; }

        public string Text { get { return item.Text; } }

        public string Value { get { return item.Value; } }

        public bool Selected { get { return item.Selected; } set { item.Selected = value; } }
    }

    // a list box: a multiple select of its items, a check box for each when CheckBoxes is set, and, when
    // TransferToID names another list box, buttons moving the selected items to it (>) and back (<);
    // the items are kept in view state
    public class RadListBox : WebControl, IPostBackDataHandler
    {
        string transfer;

        public RadListBox() : base(HtmlTextWriterTag.Div) { Items = new RadListBoxItemCollection(this); }

        public RadListBoxItemCollection Items { get; private set; }

        public bool CheckBoxes { get; set; }

        public string TransferToID { get; set; }

        public int SelectedIndex
        {
            get { return Items.ToList().FindIndex(i => i.Selected); }
            set { foreach (var i in Items) i.Selected = i.Index == value; }
        }

        public event RadListBoxTransferredEventHandler Transferred;

        protected override void OnPreRender(System.EventArgs e)
        {
            base.OnPreRender(e);
            Page.RegisterRequiresPostBack(this);
        }

        protected override object SaveViewState()
        {
            return new object[] { base.SaveViewState(), Items.Select(i => i.Text).ToArray(), Items.Select(i => i.Value).ToArray(),
                Items.Select(i => i.Checked).ToArray(), Items.Select(i => i.Selected).ToArray() };
        }

        protected override void LoadViewState(object savedState)
        {
            var s = (object[])savedState;
            base.LoadViewState(s[0]);
            var texts = (string[])s[1]; var values = (string[])s[2]; var checks = (bool[])s[3]; var selected = (bool[])s[4];
            Items.Clear();
            for (int i = 0; i < texts.Length; i++)
                Items.Add(new RadListBoxItem(texts[i]) { Value = values[i], Checked = checks[i], Selected = selected[i] });
        }

        public bool LoadPostData(string postDataKey, System.Collections.Specialized.NameValueCollection postCollection)
        {
            var selected = postCollection.GetValues(UniqueID) ?? new string[0];
            var checks = postCollection.GetValues(UniqueID + "$checked") ?? new string[0];
            foreach (var item in Items)
            {
                item.Selected = selected.Contains(item.Index.ToString());
                if (CheckBoxes)
                    item.Checked = checks.Contains(item.Index.ToString());
            }
            transfer = postCollection[UniqueID + "$to"] != null ? "to" : postCollection[UniqueID + "$from"] != null ? "from" : null;
            return transfer != null;
        }

        public void RaisePostDataChangedEvent()
        {
            var other = (RadListBox)NamingContainer.FindControl(TransferToID);
            var source = transfer == "to" ? this : other;
            var destination = transfer == "to" ? other : this;
            var moved = source.Items.Where(i => i.Selected).ToList();
            foreach (var item in moved)
            {
                source.Items.Remove(item);
                item.Selected = false;
                destination.Items.Add(item);
            }
            if (Transferred != null)
                Transferred(this, new RadListBoxTransferredEventArgs(moved, destination));
        }

        protected override void RenderContents(HtmlTextWriter writer)
        {
            writer.AddAttribute(HtmlTextWriterAttribute.Name, UniqueID);
            writer.AddAttribute(HtmlTextWriterAttribute.Multiple, "multiple");
            writer.AddAttribute(HtmlTextWriterAttribute.Size, "8");
            writer.RenderBeginTag(HtmlTextWriterTag.Select);
            foreach (var item in Items)
            {
                writer.AddAttribute(HtmlTextWriterAttribute.Value, item.Index.ToString());
                if (item.Selected)
                    writer.AddAttribute(HtmlTextWriterAttribute.Selected, "selected");
                writer.RenderBeginTag(HtmlTextWriterTag.Option);
                writer.WriteEncodedText(item.Text);
                writer.RenderEndTag();
            }
            writer.RenderEndTag();
            if (CheckBoxes)
                foreach (var item in Items)
                {
                    writer.RenderBeginTag(HtmlTextWriterTag.Label);
                    writer.AddAttribute(HtmlTextWriterAttribute.Type, "checkbox");
                    writer.AddAttribute(HtmlTextWriterAttribute.Name, UniqueID + "$checked");
                    writer.AddAttribute(HtmlTextWriterAttribute.Value, item.Index.ToString());
                    if (item.Checked)
                        writer.AddAttribute(HtmlTextWriterAttribute.Checked, "checked");
                    writer.RenderBeginTag(HtmlTextWriterTag.Input);
                    writer.RenderEndTag();
                    writer.WriteEncodedText(item.Text);
                    writer.RenderEndTag();
                    writer.WriteBreak();
                }
            if (!string.IsNullOrEmpty(TransferToID))
            {
                writer.Write("<input type=\"submit\" name=\"" + UniqueID + "$to\" value=\"&gt;\" />");
                writer.Write("<input type=\"submit\" name=\"" + UniqueID + "$from\" value=\"&lt;\" />");
            }
        }
    }

    // a list box's items; each knows the list box it is in
    public class RadListBoxItemCollection : System.Collections.ObjectModel.Collection<RadListBoxItem>
    {
        readonly RadListBox owner;

        public RadListBoxItemCollection(RadListBox owner) { this.owner = owner; }

        protected override void InsertItem(int index, RadListBoxItem item)
        {
            item.ListBox = owner;
            base.InsertItem(index, item);
        }

        protected override void RemoveItem(int index)
        {
            this[index].ListBox = null;
            base.RemoveItem(index);
        }
    }

    public class RadListBoxItem
    {
        public RadListBoxItem(string text) { Text = text; Value = text; }

        internal RadListBox ListBox { get; set; }

        public string Text { get; set; }

        public string Value { get; set; }

        public bool Checked { get; set; }

        public bool Selected { get; set; }

        public int Index { get { return ListBox == null ? -1 : ListBox.Items.IndexOf(this); } }
    }

    public delegate void RadListBoxTransferredEventHandler(object sender, RadListBoxTransferredEventArgs e);

    public class RadListBoxTransferredEventArgs : System.EventArgs
    {
        public RadListBoxTransferredEventArgs(IList<RadListBoxItem> items, RadListBox destinationListBox)
        {
            Items = items;
            DestinationListBox = destinationListBox;
        }

        public IList<RadListBoxItem> Items { get; private set; }

        public RadListBox DestinationListBox { get; private set; }
    }

    // a list view whose item events hand on Telerik's event arguments; its data items are named by their place
    public class RadListView : ListView
    {
        public new event RadListViewItemEventHandler ItemDataBound;

        public new event RadListViewCommandEventHandler ItemCommand;

        public void Rebind() { DataBind(); }

        // the item being bound is in Items when ItemDataBound comes, as in Telerik's list (the ListView adds it after)
        ListViewDataItem binding;

        public override IList<ListViewDataItem> Items
        {
            get { return binding == null || base.Items.Contains(binding) ? base.Items : base.Items.Concat(new[] { binding }).ToList(); }
        }

        protected override void OnItemCreated(ListViewItemEventArgs e)
        {
            var item = e.Item as ListViewDataItem;
            if (item != null && item.ID == null)
                item.ID = "ctrl" + item.DisplayIndex;
            base.OnItemCreated(e);
        }

        protected override void OnItemDataBound(ListViewItemEventArgs e)
        {
            base.OnItemDataBound(e);
            var item = e.Item as ListViewDataItem;
            binding = item;
            if (ItemDataBound != null)
                ItemDataBound(this, new RadListViewItemEventArgs(new RadListViewItem(e.Item, item != null && item.DisplayIndex == EditIndex)));
            binding = null;
        }

        protected override void OnItemCommand(ListViewCommandEventArgs e)
        {
            if (ItemCommand != null)
                ItemCommand(this, new RadListViewCommandEventArgs(e.CommandName));
            base.OnItemCommand(e);
        }

        // an Update command writes nothing through the data source: the page takes the values itself (UpdateValues)
        protected override void OnItemUpdating(ListViewUpdateEventArgs e)
        {
            e.Cancel = true;
            base.OnItemUpdating(e);
        }

        // the item's two-way bound values written into the object's properties of the same names (all of them: Mono's
        // ExtractItemValues hands over only the key values unless asked to include them)
        internal void UpdateValues(ListViewDataItem item, object target)
        {
            var values = new System.Collections.Specialized.OrderedDictionary();
            ExtractItemValues(values, item, true);
            var properties = System.ComponentModel.TypeDescriptor.GetProperties(target);
            foreach (System.Collections.DictionaryEntry value in values)
            {
                var property = properties[(string)value.Key];
                if (property == null || property.IsReadOnly)
                    continue;
                var text = value.Value as string;
                property.SetValue(target, text != null && property.PropertyType != typeof(string)
                    ? property.Converter.ConvertFromInvariantString(text) : value.Value);
            }
        }
    }

    public static class ListViewDataItemExtensions
    {
        // Telerik's RadListViewDataItem.UpdateValues: the item's two-way bound values into the object
        public static void UpdateValues(this ListViewDataItem item, object target)
        {
            Control listView = item.Parent;
            while (!(listView is RadListView))
                listView = listView.Parent;
            ((RadListView)listView).UpdateValues(item, target);
        }
    }

    public class RadListViewItem
    {
        readonly ListViewItem item;

        public RadListViewItem(ListViewItem item, bool isInEditMode) { this.item = item; IsInEditMode = isInEditMode; }

        public string ID { get { return item.ID; } }

        public bool IsInEditMode { get; private set; }

        public Control FindControl(string id) { return item.FindControl(id); }
    }

    public delegate void RadListViewItemEventHandler(object sender, RadListViewItemEventArgs e);

    public class RadListViewItemEventArgs : System.EventArgs
    {
        public RadListViewItemEventArgs(RadListViewItem item) { Item = item; }

        public RadListViewItem Item { get; private set; }
    }

    public delegate void RadListViewCommandEventHandler(object sender, RadListViewCommandEventArgs e);

    public class RadListViewCommandEventArgs : System.EventArgs
    {
        public RadListViewCommandEventArgs(string commandName) { CommandName = commandName; }

        public string CommandName { get; private set; }
    }
}
