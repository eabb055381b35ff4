/*
 * A themed search bar for a tree view, with a label, a borderless text box in a padded panel, a
 * filter toggle button and a one-pixel separator, laid out in a table. The constructor builds the
 * controls first. It then follows icon and color theme changes for the control's WinForms
 * lifetime, applies the current color theme once, and restores the filter state from
 * application-wide settings. Callers feed keys in through Process, ProcessBackspace, ProcessPaste
 * and Clear. The box shows itself only while its text is non-empty.
 */
namespace JetBrains.Psi.Features.UI.DevExpressTreeView
{
    using System;
    using System.Drawing;
    using System.Globalization;
    using System.Windows.Forms;
    using JetBrains.Application.Settings;
    using JetBrains.Application.UI.Components;
    using JetBrains.Application.UI.Components.Theming;
    using JetBrains.Application.UI.Controls;
    using JetBrains.Application.UI.Utils;
    using JetBrains.Application.UI.Icons.CommonThemedIcons;
    using JetBrains.Application.Icons;
    using JetBrains.DataFlow;
    using JetBrains.UI.Controls.TreeView;
    using JetBrains.UI.Controls.StripEx;
    using JetBrains.UI.Icons;
    using JetBrains.Application.UI.Icons;

    public class QuickSearchBox : SafeUserControl
    {
        private static readonly IconId ourFilterIcon = CommonThemedIcons.Filter.Id;
        private TableLayoutPanel myLayoutPanel;
        private Panel myTextBoxPanel;
        private TextBox myTextBox;
        private Label mySearchLabel;
        private Label mySeparatorLabel;
        private CheckButton myFilterButton;
        private readonly ISettingsStore mySettingsStore;
        /// <summary>
        /// Latched true by the SearchForeColor setter and never reset, so ApplyColorTheme stops
        /// overwriting a caller's text color on later theme changes.
        /// </summary>
        private bool myUseCustomSearchForeColor;

        public QuickSearchBox(IUIApplication environment)
            : base(environment)
        {
            mySettingsStore = Environment.Settings;

            // Must run before the theme handlers and ApplyColorTheme, which touch the controls it
            // creates.
            InitializeComponent();
            var lifetime = this.DefineWinFormsLifetime();

            environment.Theming.CurrentIconTheme.Change.Advise_HasNew(lifetime,() =>
            {
                myFilterButton.Image =
                    environment.Theming.Icons[ourFilterIcon].CurrentGdipBitmapNotSure();
            });

            environment.Theming.ColorThemeChanged.Advise(lifetime, () =>
                ApplyColorTheme(environment.Theming.GetCurrentColorTheme()));

            ApplyColorTheme(environment.Theming.GetCurrentColorTheme());

            // Goes through the property setter, so the loaded value is also written straight back
            // to the settings store.
            FilterChecked = mySettingsStore.BindToContextTransient(ContextRange.ApplicationWide).GetValue((QuickSearchBoxSettings s) => s.FilterChecked);
        }

        private void ApplyColorTheme(ColorTheme colorTheme)
        {
            var table = new ThemedColorTable(colorTheme);

            BackColor = colorTheme.GetGDIColor(ThemeColor.ToolbarBackgroundGradientMiddle);
            ForeColor = colorTheme.GetGDIColor(ThemeColor.ToolbarForeground);
            myTextBoxPanel.BackColor = colorTheme.GetGDIColor(ThemeColor.TextBoxBackground);
            myTextBox.BackColor = colorTheme.GetGDIColor(ThemeColor.TextBoxBackground);

            // The theme's foreground applies only until a custom color is set through
            // SearchForeColor.
            if (!myUseCustomSearchForeColor)
            {
                myTextBox.ForeColor = colorTheme.GetGDIColor(ThemeColor.ToolbarForeground);
            }

            mySeparatorLabel.BackColor = table.ToolStripBorder;
            myFilterButton.ColorTable = table;
        }

        /// <summary>
        /// Rows 0 and 2 share the spare height 50/50 around the auto-sized row 1, which centers the
        /// text box panel vertically. The label and button span rows 0 to 2, and the separator
        /// spans all three columns in row 3.
        /// </summary>
        private void InitializeComponent()
        {
            myLayoutPanel = new TableLayoutPanel();
            mySearchLabel = new Label();
            myTextBoxPanel = new Panel();
            myTextBox = new TextBox();
            myFilterButton = new CheckButton();
            mySeparatorLabel = new Label();

            myLayoutPanel.SuspendLayout();
            myTextBoxPanel.SuspendLayout();
            SuspendLayout();

            // Layout
            myLayoutPanel.ColumnCount = 3;
            myLayoutPanel.RowCount = 4;
            myLayoutPanel.ColumnStyles.Insert(0, new ColumnStyle(SizeType.AutoSize));
            myLayoutPanel.ColumnStyles.Insert(1, new ColumnStyle(SizeType.Percent, 100));
            myLayoutPanel.ColumnStyles.Insert(2, new ColumnStyle(SizeType.AutoSize));
            myLayoutPanel.RowStyles.Insert(0, new RowStyle(SizeType.Percent, 50));
            myLayoutPanel.RowStyles.Insert(1, new RowStyle(SizeType.AutoSize));
            myLayoutPanel.RowStyles.Insert(2, new RowStyle(SizeType.Percent, 50));
            myLayoutPanel.RowStyles.Insert(3, new RowStyle(SizeType.AutoSize));
            myLayoutPanel.Dock = DockStyle.Top;
            myLayoutPanel.Margin = new Padding(0);
            myLayoutPanel.AutoSize = true;
            mySearchLabel.Dock = DockStyle.Left;
            mySearchLabel.TabStop = false;
            mySearchLabel.Text = "Search:";
            mySearchLabel.TextAlign = ContentAlignment.MiddleRight;
            mySearchLabel.Margin = new Padding(0, 0, 3, 0);
            mySearchLabel.AutoSize = true;
            myTextBoxPanel.Dock = DockStyle.Top;
            myTextBoxPanel.Padding = new Padding(4, 3, 4, 2);
            myTextBoxPanel.Margin = new Padding(0);
            myTextBoxPanel.TabStop = false;
            myTextBoxPanel.AutoSize = true;
            myTextBox.Dock = DockStyle.Top;
            myTextBox.TabIndex = 0;
            myTextBox.TextChanged += OnSearchTextChanged;
            myTextBox.BorderStyle = BorderStyle.None;
            myFilterButton.Dock = DockStyle.Right;
            myFilterButton.TabIndex = 1;
            myFilterButton.ToolTipText = "Show matching rows only";
            myFilterButton.Size = new Size(25, 23);
            myFilterButton.MinimumSize = new Size(25, 23);
            mySeparatorLabel.Dock = DockStyle.Top;
            mySeparatorLabel.Margin = new Padding(0, 2, 0, 0);
            mySeparatorLabel.TabStop = false;
            mySeparatorLabel.Size = new Size(100, 1);
            myLayoutPanel.Controls.Add(mySearchLabel, 0, 0);
            myLayoutPanel.SetRowSpan(mySearchLabel, 3);
            myTextBoxPanel.Controls.Add(myTextBox);
            myLayoutPanel.Controls.Add(myTextBoxPanel, 1, 1);
            myLayoutPanel.Controls.Add(myFilterButton, 2, 0);
            myLayoutPanel.SetRowSpan(myFilterButton, 3);
            myLayoutPanel.Controls.Add(mySeparatorLabel, 0, 3);
            myLayoutPanel.SetColumnSpan(mySeparatorLabel, 3);

            Controls.Add(myLayoutPanel);
            AutoSize = true;

            myLayoutPanel.ResumeLayout(true);
            myTextBoxPanel.ResumeLayout(true);
            ResumeLayout(true);
        }

        #region Control wrappers

        public event EventHandler FilterStateChanged
        {
            // Handlers are attached straight to the button, so the sender they receive is the
            // button, not this control.
            add { myFilterButton.CheckedChanged += value; }
            remove { myFilterButton.CheckedChanged -= value; }
        }

        // Control wrapper, so that other classes can simply check whether to filter non-matches
        public bool FilterChecked
        {
            get { return myFilterButton.Checked; }
            set
            {
                myFilterButton.Checked = value;
                // Every assignment is persisted application-wide, including the one made during
                // construction.
                mySettingsStore.BindToContextTransient(ContextRange.ApplicationWide).SetValue((QuickSearchBoxSettings s) => s.FilterChecked, value);
            }
        }

        // It would probably be simpler to expose the whole text box, but wrappers will do for now.
        // Of course, if there ever is a need for this control's text box, we could simple set the
        // public TextBox field to internal, and make the field itself public. I think this is
        // cleaner. For now, until this control is only used with the explorer, we should be
        // safe from being tied into presentational implementation detail.
        public string SearchText
        {
            get { return myTextBox.Text; }
            set { myTextBox.Text = value; }
        }

        public Color SearchForeColor
        {
            get { return myTextBox.ForeColor; }
            set { myTextBox.ForeColor = value; myUseCustomSearchForeColor = true; }
        }

        public event EventHandler SearchTextChanged
        {
            // Handlers get the inner TextBox as sender. They run alongside OnSearchTextChanged,
            // which the constructor's InitializeComponent call already attached.
            add { myTextBox.TextChanged += value; }
            remove { myTextBox.TextChanged -= value; }
        }

        #endregion

        #region Methods

        public void Process(char c)
        {
            // AppendText raises TextChanged, so the first character makes the box visible through
            // OnSearchTextChanged.
            myTextBox.AppendText(c.ToString(CultureInfo.CurrentCulture));
        }

        private void OnSearchTextChanged(object sender, EventArgs e)
        {
            var visible = myTextBox.Text.Length > 0;
            // Focus moves to the parent before the control hides, so it does not stay in a hidden
            // text box.
            if (!visible && myTextBox.Focused)
                Parent.Focus();
            Visible = visible;
        }

        public void Clear()
        {
            myTextBox.Clear();
        }

        public void ProcessBackspace()
        {
            var s = myTextBox.Text;
            // Requires non-empty text, because on empty text Substring(0, -1) throws
            // ArgumentOutOfRangeException. For example, "abc" becomes "ab".
            myTextBox.Text = s.Substring(0, s.Length - 1);
        }

        public void ProcessPaste(string data)
        {
            // Replaces the whole text rather than inserting. "  foo \n" becomes "foo", and an
            // all-whitespace paste empties and hides the box.
            myTextBox.Text = data.Trim();
        }

        #endregion
    }
}
