/*
 * Edits automation scripts stored through ScriptsBLL in a window built in code. Picking a script
 * in the left list loads its name, voice keyword and last result, and parses its s_script JSON
 * into mSteps. Adding, editing, copying, pasting and deleting steps change mSteps only in memory.
 * SaveScript serializes mSteps back into s_script and updates the record. Run saves first and then
 * only marks the script through SetWaitRun. Selected steps are mapped to positions in mSteps by
 * AutomationStepEditing, which also builds and reads clipboard JSON and widens deletions to
 * matching start/end steps.
 */
using System.IO;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using Newtonsoft.Json;
using ObsaRix.BLL;
using ObsaRix.Utils;
using ObsaRix.View;
using ObsaRixWebsite.BLL;
using ObsaRixWebsite.DAL;
using ObsaRixWebsite.Model;

namespace ObsaRix
{
    /// <summary>
    /// 脚本引擎：编辑自动化脚本（名称、语音关键词、步骤），复制/粘贴/删除步骤，保存与运行
    /// </summary>
    public class AutoMacroWindow : Window
    {
        private readonly ScriptsBLL mScriptsBLL;
        /// <summary>
        /// One FormMaker shared by all buttons so they get the same colors.
        /// </summary>
        private readonly FormMaker mFormMaker = new FormMaker(ColorManager.ColorBasic, ColorManager.ColorBorder);
        /// <summary>
        /// The list shows each script's s_name.
        /// </summary>
        private readonly ListBox mScriptList = new ListBox { DisplayMemberPath = "s_name", Margin = new Thickness(10, 10, 5, 5) };
        private readonly TextBox mNameBox = new TextBox { Margin = new Thickness(0, 0, 10, 0), VerticalContentAlignment = VerticalAlignment.Center };
        private readonly TextBox mVoiceKwBox = new TextBox { VerticalContentAlignment = VerticalAlignment.Center };
        /// <summary>
        /// Extended selection allows several steps to be copied or deleted at once.
        /// </summary>
        private readonly ListView mStepList = new ListView { SelectionMode = SelectionMode.Extended, Margin = new Thickness(0, 5, 0, 5) };
        /// <summary>
        /// Editable, so a type that is not in the predefined list can still be typed in.
        /// </summary>
        private readonly ComboBox mTypeBox = new ComboBox { IsEditable = true, Width = 170, Margin = new Thickness(0, 0, 5, 0) };
        private readonly TextBox mParamsBox = new TextBox { Width = 260, Margin = new Thickness(0, 0, 5, 0), VerticalContentAlignment = VerticalAlignment.Center };
        private readonly TextBlock mResultText = new TextBlock { TextWrapping = TextWrapping.Wrap, Margin = new Thickness(0, 5, 0, 0) };
        /// <summary>
        /// 当前脚本
        /// </summary>
        private ScriptsModel? mScript;
        /// <summary>
        /// 当前脚本的步骤（编辑中，保存后写入 s_script）
        /// </summary>
        private List<ActionStepsModel> mSteps = new List<ActionStepsModel>();

        public AutoMacroWindow()
        {
            // The same database file the other windows use.
            mScriptsBLL = new ScriptsBLL(new DataHelper20251029(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Website", "ObsaRix.db")));

            Title = "脚本引擎";
            Width = 900;
            Height = 600;
            Background = Brushes.White;

            var root = new Grid();
            // Fixed 200-pixel script list on the left; the editor takes the remaining width.
            root.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(200) });
            root.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

            // 左侧：脚本列表
            var left = new DockPanel();
            var scriptButtons = new StackPanel { Orientation = Orientation.Horizontal, Margin = new Thickness(10, 0, 5, 10) };
            scriptButtons.Children.Add(Btn("新建脚本", 0, NewScript_Click));
            scriptButtons.Children.Add(Btn("删除脚本", 5, DeleteScript_Click, ColorManager.ColorRED));
            DockPanel.SetDock(scriptButtons, Dock.Bottom);
            left.Children.Add(scriptButtons);
            left.Children.Add(mScriptList);
            // Switching scripts drops unsaved edits to the previous one, because LoadScript
            // replaces the text boxes and mSteps.
            mScriptList.SelectionChanged += (s, e) => LoadScript(mScriptList.SelectedItem as ScriptsModel);
            root.Children.Add(left);

            // 右侧：脚本内容
            var right = new DockPanel { Margin = new Thickness(5, 10, 10, 10) };
            Grid.SetColumn(right, 1);
            root.Children.Add(right);

            // Four columns: label, box, label, box, with the two boxes sharing the spare width
            // equally.
            var header = new Grid { Margin = new Thickness(0, 0, 0, 5) };
            header.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            header.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            header.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            header.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            AddToGrid(header, new Label { Content = "名称" }, 0);
            AddToGrid(header, mNameBox, 1);
            AddToGrid(header, new Label { Content = "语音关键词" }, 2);
            AddToGrid(header, mVoiceKwBox, 3);
            DockPanel.SetDock(header, Dock.Top);
            right.Children.Add(header);

            // 步骤编辑：类型 + 参数（JSON）
            foreach (var field in typeof(Step).GetFields(BindingFlags.Public | BindingFlags.Static).Where(a => a.IsLiteral))
            {
                // Each public constant (IsLiteral) of Step adds its value as a choice; static
                // readonly fields are not included.
                mTypeBox.Items.Add(field.GetValue(null));
            }
            var editor = new StackPanel { Orientation = Orientation.Horizontal, Margin = new Thickness(0, 5, 0, 0) };
            editor.Children.Add(new Label { Content = "类型" });
            editor.Children.Add(mTypeBox);
            editor.Children.Add(new Label { Content = "参数" });
            editor.Children.Add(mParamsBox);
            editor.Children.Add(Btn("添加步骤", 0, AddStep_Click));
            editor.Children.Add(Btn("修改步骤", 5, EditStep_Click));

            var actions = new StackPanel { Orientation = Orientation.Horizontal, Margin = new Thickness(0, 5, 0, 0) };
            actions.Children.Add(Btn("复制步骤", 0, CopySteps_Click));
            actions.Children.Add(Btn("粘贴步骤", 5, PasteSteps_Click));
            actions.Children.Add(Btn("删除步骤", 5, DeleteSteps_Click, ColorManager.ColorRED));
            actions.Children.Add(Btn("保存", 20, Save_Click));
            actions.Children.Add(Btn("运行", 5, Run_Click));

            var bottom = new StackPanel();
            bottom.Children.Add(editor);
            bottom.Children.Add(actions);
            bottom.Children.Add(mResultText);
            DockPanel.SetDock(bottom, Dock.Bottom);
            right.Children.Add(bottom);

            // Columns bind directly to the step's as_type and as_user_params.
            mStepList.View = new GridView
            {
                Columns =
                {
                    new GridViewColumn { Header = "类型", Width = 180, DisplayMemberBinding = new Binding(nameof(ActionStepsModel.as_type)) },
                    new GridViewColumn { Header = "参数", Width = 440, DisplayMemberBinding = new Binding(nameof(ActionStepsModel.as_user_params)) }
                }
            };
            // Copies the step into the editor so Modify starts from its current values; with
            // several steps selected, SelectedItem is the first of the selection.
            mStepList.SelectionChanged += (s, e) =>
            {
                if (mStepList.SelectedItem is ActionStepsModel step)
                {
                    mTypeBox.Text = step.as_type;
                    mParamsBox.Text = step.as_user_params ?? "";
                }
            };
            right.Children.Add(mStepList);

            Content = root;
            LoadScriptList(null);
        }

        /// <summary>
        /// 重新读取脚本列表，并选中指定 ID 的脚本（为空时选第一个）
        /// </summary>
        private void LoadScriptList(string? selectId)
        {
            // A fresh list replaces ItemsSource, so the old objects can no longer be matched; the
            // selection is found again by s_id.
            var list = mScriptsBLL.GetShowList();
            mScriptList.ItemsSource = list;
            // Falls back to the first script; a change of selection raises SelectionChanged, which
            // loads the script.
            mScriptList.SelectedItem = list.FirstOrDefault(a => a.s_id == selectId) ?? list.FirstOrDefault();
            // With an empty list no script is selected, so the editor is cleared directly here.
            if (mScriptList.SelectedItem == null)
            {
                LoadScript(null);
            }
        }

        /// <summary>
        /// 显示脚本内容
        /// </summary>
        private void LoadScript(ScriptsModel? script)
        {
            mScript = script;
            mNameBox.Text = script?.s_name ?? "";
            mVoiceKwBox.Text = script?.s_voice_kw ?? "";
            // s_result is shown only when it has text.
            mResultText.Text = string.IsNullOrEmpty(script?.s_result) ? "" : "上次运行结果：" + script.s_result;
            try
            {
                // Blank s_script or JSON null both give an empty step list.
                mSteps = string.IsNullOrWhiteSpace(script?.s_script) ? new List<ActionStepsModel>() : JsonConvert.DeserializeObject<List<ActionStepsModel>>(script.s_script) ?? new List<ActionStepsModel>();
            }
            catch (JsonException ex)
            {
                // Unreadable JSON leaves an empty list, and saving afterwards stores "[]" over the
                // old text.
                mSteps = new List<ActionStepsModel>();
                MessageBox.Show("脚本步骤无法读取：" + ex.Message, "提示");
            }
            RefreshSteps();
        }

        /// <summary>
        /// 刷新步骤列表并选中指定步骤
        /// </summary>
        private void RefreshSteps(IEnumerable<ActionStepsModel>? select = null)
        {
            // Resetting to null first makes the ListView read the list again; a plain List<T>
            // sends no change notifications.
            mStepList.ItemsSource = null;
            mStepList.ItemsSource = mSteps;
            // Items are selected by object, so the steps passed in must be the instances held in
            // mSteps.
            foreach (var step in select ?? Enumerable.Empty<ActionStepsModel>())
            {
                mStepList.SelectedItems.Add(step);
            }
        }

        private int[] SelectedIndices()
        {
            // Maps the selected step objects to their positions in mSteps.
            return AutomationStepEditing.GetSelectedIndices(mSteps, mStepList.SelectedItems.Cast<ActionStepsModel>());
        }

        private void NewScript_Click(object sender, RoutedEventArgs e)
        {
            // Added as shown, with a "yyyy-MM-dd HH:mm:ss" timestamp and an empty step array.
            mScriptsBLL.Insert(new ScriptsModel { s_name = "新脚本", s_script = "[]", s_show = "1", s_addtime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") });
            // The new script is taken to be the last entry that GetShowList returns.
            LoadScriptList(mScriptsBLL.GetShowList().LastOrDefault()?.s_id);
        }

        private void DeleteScript_Click(object sender, RoutedEventArgs e)
        {
            if (mScript == null)
            {
                return;
            }
            if (MessageBox.Show("确定删除脚本“" + mScript.s_name + "”？", "提示", MessageBoxButton.YesNo) == MessageBoxResult.Yes)
            {
                // s_id is stored as text and converted for the delete call.
                mScriptsBLL.Delete(Convert.ToInt32(mScript.s_id));
                LoadScriptList(null);
            }
        }

        private void AddStep_Click(object sender, RoutedEventArgs e)
        {
            // A script and a type are required; parameters may be empty.
            if (mScript == null || string.IsNullOrWhiteSpace(mTypeBox.Text))
            {
                MessageBox.Show("请先选择脚本并填写步骤类型", "提示");
                return;
            }
            var step = new ActionStepsModel { as_type = mTypeBox.Text.Trim(), as_user_params = mParamsBox.Text.Trim() };
            // 加在所选步骤之后，未选时加在末尾
            var indices = SelectedIndices();
            // For example, with steps 1 and 4 selected the new step goes in at 5; with nothing
            // selected it is appended.
            mSteps.Insert(indices.Length == 0 ? mSteps.Count : indices.Max() + 1, step);
            // The new step becomes the only selection, so the next Add goes right after it.
            RefreshSteps(new[] { step });
        }

        private void EditStep_Click(object sender, RoutedEventArgs e)
        {
            // Needs exactly one selected step object and a type, and changes that object in place.
            if (mStepList.SelectedItem is not ActionStepsModel step || string.IsNullOrWhiteSpace(mTypeBox.Text))
            {
                MessageBox.Show("请先选择一个步骤并填写步骤类型", "提示");
                return;
            }
            step.as_type = mTypeBox.Text.Trim();
            step.as_user_params = mParamsBox.Text.Trim();
            // Setting the list again makes the grid show the changed values.
            RefreshSteps(new[] { step });
        }

        private void CopySteps_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Any InvalidOperationException from building the clipboard JSON is shown to the
                // user as a message.
                Clipboard.SetText(AutomationStepEditing.CopyToJson(mSteps, SelectedIndices()));
            }
            catch (InvalidOperationException ex)
            {
                MessageBox.Show(ex.Message, "提示");
            }
        }

        private void PasteSteps_Click(object sender, RoutedEventArgs e)
        {
            if (mScript == null)
            {
                return;
            }
            try
            {
                // Clipboard text is turned back into steps; if it can't be read, the
                // InvalidOperationException is shown to the user.
                var pasted = AutomationStepEditing.ReadFromJson(Clipboard.GetText());
                var indices = SelectedIndices();
                // Pasted steps go after the last selected step, or at the end, and are selected
                // afterwards.
                mSteps.InsertRange(indices.Length == 0 ? mSteps.Count : indices.Max() + 1, pasted);
                RefreshSteps(pasted);
            }
            catch (InvalidOperationException ex)
            {
                MessageBox.Show(ex.Message, "提示");
            }
        }

        private void DeleteSteps_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // 删除条件/循环的开始或结束时，对应的另一端一并删除
                foreach (int index in AutomationStepEditing.GetRemovalIndices(mSteps, SelectedIndices()).Reverse())
                {
                    // Removing later positions first keeps earlier indices valid; this relies on
                    // GetRemovalIndices returning them in ascending order.
                    mSteps.RemoveAt(index);
                }
                // The selection is cleared after a delete.
                RefreshSteps();
            }
            catch (InvalidOperationException ex)
            {
                MessageBox.Show(ex.Message, "提示");
            }
        }

        /// <summary>
        /// 保存当前脚本，成功返回 true
        /// </summary>
        private bool SaveScript()
        {
            // No script selected: nothing is saved and no message is shown.
            if (mScript == null)
            {
                return false;
            }
            // A blank name blocks the save, and the script record is left unchanged.
            if (string.IsNullOrWhiteSpace(mNameBox.Text))
            {
                MessageBox.Show("脚本名称不能为空", "提示");
                return false;
            }
            mScript.s_name = mNameBox.Text.Trim();
            mScript.s_voice_kw = mVoiceKwBox.Text.Trim();
            // The whole in-memory step list replaces s_script as JSON.
            mScript.s_script = JsonConvert.SerializeObject(mSteps);
            mScriptsBLL.Update(mScript);
            return true;
        }

        private void Save_Click(object sender, RoutedEventArgs e)
        {
            if (SaveScript())
            {
                // Reloading shows a renamed script with its new name and selects it again by id.
                // This replaces mScript with the reloaded object and reloads mSteps from the saved
                // JSON.
                LoadScriptList(mScript!.s_id);
                mResultText.Text = "已保存";
            }
        }

        private void Run_Click(object sender, RoutedEventArgs e)
        {
            if (SaveScript())
            {
                // This only marks the script to run; its outcome later appears as s_result, shown
                // when the script is loaded.
                mScriptsBLL.SetWaitRun(Convert.ToInt32(mScript!.s_id));
                mResultText.Text = "已加入运行队列";
            }
        }

        /// <summary>
        /// 按钮（FormMaker 样式）
        /// </summary>
        private Button Btn(string title, double left, RoutedEventHandler click, string? color = null)
        {
            // The given color, or the main color by default, is used for both color arguments.
            var button = mFormMaker.CreateBtn(12, title, left, 0, 8, 80, 30, color ?? ColorManager.ColorBasic, "", color ?? ColorManager.ColorBasic);
            button.Click += click;
            return button;
        }

        private static void AddToGrid(Grid grid, UIElement element, int column)
        {
            // Places the element in the given column of the header grid.
            Grid.SetColumn(element, column);
            grid.Children.Add(element);
        }
    }
}
