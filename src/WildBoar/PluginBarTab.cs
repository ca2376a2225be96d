/*
 * Shows the ribbon tabs reported by PluginBarManager in a checkable list, where the user can hide,
 * reorder, apply, save or reset them, and a master switch turns the whole bar on or off. Each
 * row's Tag holds its PluginBarItemState, and edits change that object in place. CollectStates
 * then hands the states back to the manager in on-screen order. The _loading flag mutes
 * OnItemChecked while rows are rebuilt or moved, so those changes don't count as user edits.
 */
using Grasshopper;
using Grasshopper.GUI.Ribbon;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace WildBoar
{
	/// <summary>
	/// A tab page for a manager window: the host reads Title and places the control that
	/// CreateContent returns.
	/// </summary>
	public class PluginBarTab : UserControl, IManagerTab
	{
		/// <summary>
		/// Each row's Tag is a PluginBarItemState, and the row order is the order that Apply and
		/// Save send.
		/// </summary>
		private readonly ListView _list;
		/// <summary>
		/// Cleared and refilled with every rebuild; a row's ImageIndex points into this list only
		/// when its tab has an icon.
		/// </summary>
		private readonly ImageList _images;
		/// <summary>
		/// True while RebuildRows or MoveSelected runs, so any ItemChecked raised by adding or
		/// reinserting rows leaves the states alone.
		/// </summary>
		private bool _loading;
		/// <summary>
		/// Holds the upper row with the move buttons, which SetContentEnabled dims along with the
		/// list.
		/// </summary>
		private FlowLayoutPanel _topPanel;
		private Button _btnApply;
		private Button _btnSave;
		private Button _btnReset;
		public string Title { get { return "İstatistik Etiketi Verileri"; } }
		public Control CreateContent() { return this; }
		public void OnTabShown() { }

		public PluginBarTab()
		{
			_images = new ImageList
			{
				ImageSize = new Size(16, 16),
				ColorDepth = ColorDepth.Depth32Bit
			};

			_list = new ListView
			{
				Dock = DockStyle.Fill,
				View = View.Details,
				CheckBoxes = true,
				FullRowSelect = true,
				HideSelection = false,
				MultiSelect = false,
				SmallImageList = _images
			};
			// Three columns, matching the three values RebuildRows puts in each row: display name,
			// source name and panel count.
			_list.Columns.Add(Module1.ResolveStateKey<string>(4055662774u), 240);
			_list.Columns.Add(Module1.GetDigitsSettingName<string>(1151732214u ^ 2439526497u), 170);
			_list.Columns.Add(Module1.ResolveFallbackKey<string>(342772750u ^ 2393508681u ^ 55539734u ^ 3738415555u), 70);
			_list.ItemChecked += OnItemChecked;

			var topPanel = new FlowLayoutPanel
			{
				Dock = DockStyle.Bottom,
				Height = 40,
				FlowDirection = FlowDirection.RightToLeft,
				Padding = new Padding(6, 6, 6, 6),
				WrapContents = false
			};

			// Right → Left sırasında: Uygula ve Kaydet EN SAĞDA durur
			_btnApply = MakeButton("Uygula", OnApplyClicked);
			_btnSave = MakeButton("Kaydet", OnSaveClicked);
			_btnReset = MakeButton(Module1.ResolveSearchText<string>(744257651u), OnResetClicked);
			var btnClose = MakeButton(Module1.GetUnexpectedCharMessage<string>(3943818322u), OnCloseClicked);

			// With right-to-left flow, the first button added sits at the far right, so the add
			// order sets the on-screen order: Apply, Save, Reset, then Close furthest left.
			topPanel.Controls.Add(_btnApply);
			topPanel.Controls.Add(_btnSave);
			topPanel.Controls.Add(_btnReset);
			topPanel.Controls.Add(btnClose);

			var topControlPanel = new FlowLayoutPanel
			{
				Dock = DockStyle.Top,
				Height = 36,
				FlowDirection = FlowDirection.LeftToRight,
				Padding = new Padding(6, 4, 6, 4),
				WrapContents = false
			};

			var info = new Label
			{
				AutoSize = true,
				TextAlign = System.Drawing.ContentAlignment.MiddleLeft,
				Padding = new Padding(12, 8, 0, 0),
				ForeColor = SystemColors.GrayText,
				Text = "Kapatırsanız Wild Boar şeridinde gösterilmez"
			};

			// Solda Yukarı ve Aşağı, sağda Info label
			topControlPanel.Controls.Add(MakeButton("Yukarı", (s, e) => MoveSelected(-1)));
			topControlPanel.Controls.Add(MakeButton("Aşağı", (s, e) => MoveSelected(+1)));
			topControlPanel.Controls.Add(info);

			_topPanel = topControlPanel;
			// Docking runs from the last-added control to the first. The master switch panel
			// therefore takes the very top, the button bar the bottom, the move row sits under the
			// switch, and the list fills what remains.
			this.Controls.Add(_list);
			this.Controls.Add(topControlPanel);
			this.Controls.Add(topPanel);
			this.Controls.Add(BuildMasterSwitchPanel());

			// The start-up enabled state uses the same switch key as the checkbox, so the content
			// and the checkbox agree.
			SetContentEnabled(BarManagerSwitches.IsEnabled(Module1.ResolveSwitchKey<string>(unchecked(3180077236u - 1876704501u - 2728920932u) ^ 449278842u ^ 449278842u)));
			RebuildRows();
		}
		private Panel BuildMasterSwitchPanel()
		{
			var panel = new Panel
			{
				Dock = DockStyle.Top,
				Height = 44,
				Padding = new Padding(8, 5, 6, 2)
			};

			// SAĞ – açıklama (Fill; Dock.Left checkbox'tan sonra geldiği için kalan tüm alanı doldurur)
			var info = new Label
			{
				Dock = DockStyle.Fill,
				AutoSize = false,
				ForeColor = System.Drawing.SystemColors.GrayText,
				TextAlign = System.Drawing.ContentAlignment.MiddleLeft,
				Padding = new Padding(6, 0, 0, 0),
				Text = ""
			};
			panel.Controls.Add(info);

			// SOL – ana switch'i de açıklama ile aynı Y hizasına yerleştir
			var chk = new CheckBox
			{
				AutoSize = true,
				Dock = DockStyle.Left,
				Text = "Wild Boar şeridi açık",
				Checked = BarManagerSwitches.IsEnabled(Module1.ResolveSwitchKey<string>(unchecked(3180077236u - 1876704501u - 2728920932u) ^ 449278842u ^ 449278842u))
			};
			panel.Controls.Add(chk);

			// Switch değiştiğinde pluginleri al/ver
			chk.CheckedChanged += (s, e) =>
			{
				try
				{
					// The bar is switched first and the panel dimmed second. If SetEnabled throws,
					// the content keeps its old state.
					PluginBarManager.SetEnabled(chk.Checked);
					SetContentEnabled(chk.Checked);
				}
				catch { }
			};

			return panel;
		}

		// Switch KAPALIYKEN tüm içerik devre dışı (panel soluk); AÇIKKEN normal
		private void SetContentEnabled(bool enabled)
		{
			try
			{
				// ListView
				_list.Enabled = enabled;
				// Üst bar
				if (_topPanel != null) _topPanel.Enabled = enabled;
				// Butonlar
				if (_btnSave != null) _btnSave.Enabled = enabled;
				// The Close button is never disabled, so the window can still be closed while the
				// switch is off.
				if (_btnApply != null) _btnApply.Enabled = enabled;
				if (_btnReset != null) _btnReset.Enabled = enabled;
			}
			catch { }
		}


		/// <summary>
		/// Width is the larger of 64 and the measured text width plus 28. For example, text
		/// measuring 50 gives 78, while text measuring 20 gives 48 and is raised to 64.
		/// </summary>
		private static Button MakeButton(string text, EventHandler onClick)
		{
			const int PADDING = 28;

			var btn = new Button
			{
				Text = text,
				Height = 28,
				Margin = new Padding(4, 0, 4, 0),
				AutoSize = false,
				TextAlign = System.Drawing.ContentAlignment.MiddleCenter
			};

			var size = TextRenderer.MeasureText(text, btn.Font);
			int measuredWidth = size.Width;

			// Metin uzunluğuna göre genişlik
			btn.Width = Math.Max(64, measuredWidth + PADDING);

			btn.Click += onClick;
			return btn;
		}

		private void RebuildRows()
		{
			_loading = true;
			try
			{
				_list.Items.Clear();
				_images.Images.Clear();
				foreach (var state in PluginBarManager.GetCurrentStates())
				{
					// Null states and states without a tab are skipped, so they never reach
					// CollectStates.
					if (state == null) continue;
					if (state.Tab == null) continue;
					var item = new ListViewItem(PluginBarManager.GetTabDisplayName(state.Tab)) { Checked = state.Visible, Tag = state };

					int pluginCount = 0;
					// The third column shows how many panels the tab has, falling back to 0 if
					// reading them fails.
					try { pluginCount = state.Tab?.Panels?.Count ?? 0; } catch { }

					item.SubItems.Add(PluginBarManager.GetTabSourceName(state.Tab));
					item.SubItems.Add(pluginCount.ToString());

					if (state.Tab.Icon != null)
					{
						// Only tabs with an icon add an image, so an image's index need not equal
						// its row's index.
						_images.Images.Add(state.Tab.Icon);
						item.ImageIndex = _images.Images.Count - 1;
					}

					// Hidden tabs show in grey text; OnItemChecked keeps this colour in step when
					// a box is toggled.
					item.ForeColor = state.Visible ? SystemColors.ControlText : SystemColors.GrayText;
					_list.Items.Add(item);
				}
			}
			catch
			{
				// nothing
			}
			finally { _loading = false; }
		}

		/// <summary>
		/// Only the in-memory state changes here; the ribbon itself stays as it is until Apply or
		/// Save.
		/// </summary>
		private void OnItemChecked(object sender, ItemCheckedEventArgs e)
		{
			if (_loading) return;
			try
			{
				var state = e.Item.Tag as PluginBarItemState;
				if (state != null)
				{
					state.Visible = e.Item.Checked;
					e.Item.ForeColor = e.Item.Checked ? SystemColors.ControlText : SystemColors.GrayText;
				}
			}
			catch
			{
				// nothing
			}
		}

		/// <summary>
		/// Moves the selected row by one place. For example, index 2 with direction -1 is removed
		/// and reinserted at 1. A move past either end returns early, and finally still clears
		/// _loading.
		/// </summary>
		private void MoveSelected(int direction)
		{
			if (_list.SelectedItems.Count == 0) return;
			try
			{
				_loading = true;
				var idx = _list.SelectedItems[0].Index;
				int target = idx + direction;
				if (target < 0 || target >= _list.Items.Count) return;

				var item = _list.Items[idx];
				_list.Items.RemoveAt(idx);
				_list.Items.Insert(target, item);
				item.Selected = true;
				item.Focused = true;
				item.EnsureVisible();
			}
			catch
			{
				// nothing
			}
			finally { _loading = false; }
		}

		/// <summary>
		/// Reads states in current row order, which is how reordering reaches the manager.
		/// </summary>
		private System.Collections.Generic.List<PluginBarItemState> CollectStates()
		{
			var list = new System.Collections.Generic.List<PluginBarItemState>();
			foreach (System.Windows.Forms.ListViewItem item in _list.Items)
			{
				var state = item.Tag as PluginBarItemState;
				if (state == null) continue;
				list.Add(state);
			}
			return list;
		}

		/// <summary>
		/// Applies the current order and visibility without saving them.
		/// </summary>
		private void OnApplyClicked(object sender, EventArgs e)
		{
			try
			{
				PluginBarManager.ApplyStates(CollectStates());
			}
			catch
			{
				// nothing
			}
		}

		private void OnSaveClicked(object sender, EventArgs e)
		{
			try
			{
				// Saves the same collected list that Apply uses; the success message appears only
				// if SaveStates returns without throwing.
				PluginBarManager.SaveStates(CollectStates());
				MessageBox.Show(this, "Yapılan değişiklikler kaydedildi.", "Başarılı", MessageBoxButtons.OK, MessageBoxIcon.Information);
			}
			catch
			{
				// nothing
			}
		}

		private void OnResetClicked(object sender, EventArgs e)
		{
			try
			{
				var d = MessageBox.Show(this, "Şerit sıralamaları default değerlere dönecek. Devam etmek istiyor musunuz?", "İşlemi Onayla", MessageBoxButtons.OKCancel, MessageBoxIcon.Question);
				if (d != DialogResult.OK) return;
				// After the defaults are restored, the rows are rebuilt from the manager so the
				// list shows the new states rather than the old ones.
				PluginBarManager.RestoreDefaults();
				RebuildRows();
			}
			catch
			{
				// nothing
			}
		}

		/// <summary>
		/// Closes the whole host form, not just this tab.
		/// </summary>
		private void OnCloseClicked(object sender, EventArgs e)
		{
			var form = FindForm();
			if (form != null) form.Close();
		}
	}
}
