/*
 * A plain item with an integer value and display text, of the kind bound to drop-down lists.
 * ToString returns the text, so a list that shows items without a template displays DisplayText
 * rather than the type name.
 */
namespace DTXEditor.Source
{
    //200512
    //设置转速下拉菜单可选项目的数据结构
    //参考
    //https://learn.microsoft.com/zh-cn/dotnet/desktop/wpf/data/how-to-bind-all-members-of-an-object-to-the-controls-of-a-windows-presentation-foundation-form?view=netframeworkdesktop-4.8
    public class NoteItem
    {
        private int _value;
        private string _displayText;
        public int Value
        {
            get => this._value;
            set => this._value = value;
        }
        public string DisplayText
        {
            get => this._displayText;
            set => this._displayText = value;
        }

        public override string ToString()
        {
            return DisplayText;
        }
    }
}
