using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Controls.Primitives;
using System.Windows.Shapes;

namespace UserInterfaceLibrary.ColourMaps.Controls
{
	/// <summary>
	/// Shows the legend of its data context, a ColourMapRendererViewModel: the title, then a colour swatch and value per row.
	/// </summary>
	public class ColourMapLegend : UserControl
	{
		public ColourMapLegend()
		{
			// Content is built only when the data context changes. A context that is not a
			// ColourMapRendererViewModel shows an empty panel.
			DataContextChanged += (s, e) => Build(DataContext as ColourMapRendererViewModel);
		}

		private void Build(ColourMapRendererViewModel legend)
		{
			var panel = new StackPanel { Margin = new Thickness(4) };
			// A null legend or an empty title shows no heading.
			if (!string.IsNullOrEmpty(legend?.Title))
			{
				panel.Children.Add(new TextBlock { Text = legend.Title, FontWeight = FontWeights.Bold });
			}
			// A null legend or null Entries gives no rows.
			foreach (var entry in legend?.Entries ?? new ColourMapLegendEntry[0])
			{
				var row = new StackPanel { Orientation = Orientation.Horizontal };
				// Only R, G and B are read; FromRgb makes the swatch fully opaque.
				row.Children.Add(new Rectangle { Width = 20, Height = 14, Fill = new SolidColorBrush(Color.FromRgb(entry.Colour.R, entry.Colour.G, entry.Colour.B)) });
				row.Children.Add(new TextBlock { Text = entry.Label, Margin = new Thickness(4, 0, 0, 0) });
				panel.Children.Add(row);
			}
			// This replaces the whole content, dropping the previous panel.
			Content = panel;
		}
	}

	/// <summary>
	/// The fields of a SelectConfigurableColourMapViewModel (its data context): type, range preset, limits, required thickness,
	/// neutral zone, and adding or removing a preset.
	/// </summary>
	public class SelectConfigurableColourMapView : UserControl
	{
		private readonly Grid m_Grid = new Grid { Margin = new Thickness(4) };

		public SelectConfigurableColourMapView()
		{
			m_Grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
			// Column 0 sizes to the longest label, and column 1 takes the rest, at least 150 wide.
			m_Grid.ColumnDefinitions.Add(new ColumnDefinition { MinWidth = 150 });
			// Type can be changed only while CanChangeType is true.
			AddRow("Type", Bind(new ComboBox(), ItemsControl.ItemsSourceProperty, "ColourMapTypes", Selector.SelectedItemProperty, "SelectedType", "CanChangeType"));
			var presets = new ComboBox { DisplayMemberPath = "Name" };
			// Preset items show their Name. With no enable path, this box stays enabled.
			AddRow("Range preset", Bind(presets, ItemsControl.ItemsSourceProperty, "ColourRange", Selector.SelectedItemProperty, "SelectedPreset", null));
			AddRow("Minimum", Field("Minimum", "LimitsReadOnly"));
			AddRow("Maximum", Field("Maximum", "LimitsReadOnly"));
			AddRow("Required thickness", Field("RequiredThickness", "LimitsReadOnly"));
			var neutralZone = Field("NeutralZone", "NeutralZoneReadOnly");
			// The read-only binding still applies, and HasNeutralZone false also disables the box.
			neutralZone.SetBinding(IsEnabledProperty, "HasNeutralZone");
			AddRow("Neutral zone", neutralZone);
			var presetName = new TextBox();
			// PresetName is written on every keystroke, whereas the value fields write back only
			// on lost focus.
			presetName.SetBinding(TextBox.TextProperty, new Binding("PresetName") { UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged });
			var buttons = new StackPanel { Orientation = Orientation.Horizontal };
			buttons.Children.Add(CommandButton("Add preset", "AddPresetCommand"));
			buttons.Children.Add(CommandButton("Remove preset", "RemovePresetCommand"));
			// Rows appear in call order, so the buttons row follows the preset name row even
			// though it was built first.
			AddRow("Preset name", presetName);
			AddRow("", buttons);
			Content = m_Grid;
		}

		private void AddRow(string label, FrameworkElement field)
		{
			m_Grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
			var text = new Label { Content = label };
			// The new row is the last one. The label stays in column 0, the default.
			Grid.SetRow(text, m_Grid.RowDefinitions.Count - 1);
			Grid.SetRow(field, m_Grid.RowDefinitions.Count - 1);
			Grid.SetColumn(field, 1);
			field.Margin = new Thickness(2);
			m_Grid.Children.Add(text);
			m_Grid.Children.Add(field);
		}

		private static FrameworkElement Bind(ComboBox box, DependencyProperty items, string itemsPath, DependencyProperty selected, string selectedPath, string enabledPath)
		{
			box.SetBinding(items, itemsPath);
			box.SetBinding(selected, new Binding(selectedPath) { Mode = BindingMode.TwoWay });
			if (enabledPath != null)
			{
				box.SetBinding(IsEnabledProperty, enabledPath);
			}
			return box;
		}

		private static TextBox Field(string path, string readOnlyPath)
		{
			var box = new TextBox();
			// The value is written back when the box loses focus.
			box.SetBinding(TextBox.TextProperty, new Binding(path) { Mode = BindingMode.TwoWay, UpdateSourceTrigger = UpdateSourceTrigger.LostFocus });
			box.SetBinding(TextBoxBase.IsReadOnlyProperty, readOnlyPath);
			return box;
		}

		private static Button CommandButton(string text, string commandPath)
		{
			var button = new Button { Content = text, Margin = new Thickness(0, 0, 4, 0), Padding = new Thickness(6, 2, 6, 2) };
			button.SetBinding(Button.CommandProperty, commandPath);
			return button;
		}
	}
}
