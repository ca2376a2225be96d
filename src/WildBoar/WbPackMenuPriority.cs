/*
 * Adds Wild Boar pack and import commands to the Grasshopper editor and runs them against the
 * active canvas. When the assembly loads it subscribes to canvas creation and destruction. Each
 * new canvas gets its hooks attached and, once per editor, two items inserted into the Extensions
 * menu. Packing turns the current selection into an UnlockableComponent through ClusterFactory and
 * reports whether the result is encrypted. Importing reads a .gh file into a new component, places
 * it at the centre of the view with an undo record, and asks for a password.
 */
using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using Grasshopper;
using Grasshopper.GUI;
using Grasshopper.GUI.Canvas;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Parameters;
using Grasshopper.Kernel.Undo;
using Grasshopper.Kernel.Undo.Actions;

namespace WildBoar
{
    public partial class WbPackMenuPriority : GH_AssemblyPriority
    {
        /// <summary>
        /// The ampersand makes W the menu access key. The same string is the pack item's Name,
        /// which the duplicate check searches for, and error captions strip the ampersand.
        /// </summary>
        private static readonly string MenuName = "Wild Boar 패킹 (&W)";

        public override GH_LoadingInstruction PriorityLoad()
        {
            // Subscribing here means only canvases created after load get hooks and menu items;
            // returning Proceed lets loading continue.
            Grasshopper.Instances.CanvasCreated += Instances_CanvasCreated;
            Grasshopper.Instances.CanvasDestroyed += Instances_CanvasDestroyed;
            return GH_LoadingInstruction.Proceed;
        }

        private void Instances_CanvasCreated(GH_Canvas canvas)
        {
            // Hooks attach outside the try block, so a failed menu insertion still leaves the
            // canvas hooked.
            WbPackCanvasHookManager.Attach(canvas);

            try
            {
                var editor = Grasshopper.Instances.DocumentEditor;
                if (editor == null) return;

                // 캔버스 Form.MainMenuStrip에서 Extensions 메뉴 찾기
                var mainStrip = editor.MainMenuStrip;
                // Only top-level items are searched; without an Extensions item the handler
                // returns with the hook attached but no menu items added.
                ToolStripItem[] found = mainStrip.Items.Find("extensionsToolStripMenuItem", false);
                if (found.Length == 0) return;
                ToolStripMenuItem extensionsItem = (ToolStripMenuItem)found[0];

                // 중복 방지: 이미 우리 항목이 있으면 스킵
                var items = extensionsItem.DropDownItems;
                // This handler runs for every canvas creation, and the menu items are never
                // removed, so finding the pack item by name means both items already exist.
                if (items.Find(MenuName, false).Length != 0)
                {
                    return; // 이미 존재
                }

                var packItem = new ToolStripMenuItem(MenuName);
                packItem.Name = MenuName;
                packItem.ToolTipText = "활성 캔버스의 선택/전체 컴포넌트를 .gh 파일로 패킹합니다";
                packItem.Click += MenuPackClicked;

                var importItem = new ToolStripMenuItem("패킹 파일 가져오기 (섹션 패키지)");
                // The Name joins MenuName with a string from Module1, so it differs from the pack
                // item's Name.
                importItem.Name = CombineText(MenuName, Module1.GetErrorText<string>(540407343u));
                importItem.ToolTipText = "서명된 .gh 패킹 파일을 선택해 섹션으로 가져옵니다";
                importItem.Click += MenuImportClicked;

                // 섹션 구분선 바로 뒤에 삽입 (섹션 구분선이 없으면 맨 끝에 추가)
                int insertAt = items.Count;
                // Example: with five items and the matching separator at index 3, insertAt becomes
                // 4 and the items land at 4 and 5; with no match both are appended at 5 and 6.
                for (int s = 0; s < items.Count; s++)
                {
                    if (items[s].Name == Module1.ResolveAccessibleName<string>(0x59C34AEEu))
                    {
                        insertAt = s + 1;
                        break;
                    }
                }
                items.Insert(insertAt, packItem);
                items.Insert(insertAt + 1, importItem);
            }
            catch
            {
                // 메뉴 삽입 실패해도 치명적이진 않음 (UI 기능만 영향)
            }
        }

        private void Instances_CanvasDestroyed(GH_Canvas canvas)
        {
            // Only the hook is detached, which is why creation must guard against inserting the
            // menu items twice.
            WbPackCanvasHookManager.Detach(canvas);
            // 캔버스가 파괴돼도 메뉴 아이템은 재사용 대상 → 굳이 제거하지 않는다.
        }

        private static void MenuPackClicked(object sender, EventArgs e)
        {
            PackFromActiveCanvas();
        }

        private static void MenuImportClicked(object sender, EventArgs e)
        {
            ImportFromFile();
        }

        /// <summary>
        /// .gh 패킹 파일을 선택해 활성 캔버스 중앙에 새 섹션으로 가져오기.
        /// </summary>
        internal static void ImportFromFile()
        {
            GH_Document document = null;
            try
            {
                var canvas = Instances.ActiveCanvas;
                document = canvas != null ? canvas.Document : null;
                if (document == null)
                {
                    MessageBox.Show("먼저 Grasshopper 캔버스를 활성화해주세요.",
                        "Wild Boar", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                    return;
                }

                string ghPath;
                using (var dialog = new OpenFileDialog())
                {
                    dialog.Title = "패킹 파일 가져오기";
                    dialog.Filter = "Wild Boar 패킹 파일 (*.gh)|*.gh|모든 파일 (*.*)|*.*";
                    dialog.InitialDirectory = PasswordDialogs.ResolveDataFolder();
                    if (dialog.ShowDialog() != DialogResult.OK)
                        return;
                    ghPath = dialog.FileName;
                }

                byte[] packBytes;
                try
                {
                    // Read failures get their own message with DescribeException text and end the
                    // import before anything is created.
                    packBytes = File.ReadAllBytes(ghPath);
                }
                catch (Exception readEx)
                {
                    MessageBox.Show(
                        CombineText("패킹 파일을 읽을 수 없습니다: ", DescribeException(readEx)),
                        "Wild Boar",
                        MessageBoxButtons.OK,
                        MessageBoxIcon.Hand);
                    return;
                }

                UnlockableComponent result = new UnlockableComponent();
                // Attributes are created up front because Pivot and layout are set on them below.
                result.CreateAttributes();

                // On rejection nothing has yet been added to the document or the undo stack.
                if (!result.TryLoadPack(packBytes))
                {
                    MessageBox.Show("유효한 Wild Boar 패킹 파일이 아닙니다.",
                        "Wild Boar", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                    return;
                }

                // For example, a path ending in beam.gh gives the nickname "beam".
                result.NickName = Path.GetFileNameWithoutExtension(ghPath);

                GH_Viewport viewport = canvas.Viewport;
                RectangleF visibleRegion = viewport.VisibleRegion;
                // Example: a visible region at X=100, Y=50, 800 by 600 puts the pivot at (500,
                // 350).
                result.Attributes.Pivot = new PointF(
                    visibleRegion.X + 0.5f * visibleRegion.Width,
                    visibleRegion.Y + 0.5f * visibleRegion.Height
                );
                result.Attributes.ExpireLayout();
                result.Attributes.PerformLayout();

                // The undo record is pushed by hand, holding an add action for this same
                // component.
                GH_UndoRecord record = new GH_UndoRecord("패킹 .gh 가져오기");
                record.AddAction(new GH_AddObjectAction(result));
                document.UndoServer.PushUndoRecord(record);

                document.AddObject(result, false, int.MaxValue);
                // Deselecting first leaves the imported component as the only selected object.
                document.DeselectAll();
                result.Attributes.Selected = true;

                // Once the password prompt is done, HasData decides the outcome: data present
                // triggers a recompute, otherwise the component stays on the canvas locked and the
                // user is told.
                result.PromptPassword(null);
                if (result.HasData)
                {
                    result.ExpireSolution(true);
                }
                else
                {
                    MessageBox.Show("섹션이 아직 잠겨 있습니다. 비밀번호를 입력하면 사용할 수 있습니다.",
                        "Wild Boar", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                }
                canvas.Refresh();
            }
            catch (Exception ex)
            {
                // This outer handler shows ex.Message, while PackFromActiveCanvas passes the
                // exception through DescribeException.
                MessageBox.Show(
                    MenuName.Replace("&", "") + ": " + ex.Message,
                    "Wild Boar",
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Hand);
            }
        }

        /// <summary>
        /// 활성 캔버스에서 선택한 컴포넌트를 Wild Boar 섹션으로 패킹합니다.
        /// </summary>
        internal static void PackFromActiveCanvas()
        {
            GH_Document document = null;
            try
            {
                var canvas = Instances.ActiveCanvas;
                document = canvas != null ? canvas.Document : null;
                if (document == null)
                {
                    MessageBox.Show("먼저 Grasshopper 캔버스를 활성화해주세요. (캔버스 편집창을 열어 포커스)",
                        "Wild Boar", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                    return;
                }

                // An empty selection stops here, before any authorisation check or dialog.
                if (document.SelectedCount == 0)
                {
                    MessageBox.Show("패킹할 컴포넌트를 먼저 선택해주세요.",
                        "Wild Boar", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                    return;
                }

                // When AuthUi.tog returns false the command ends silently.
                if (!AuthUi.tog(Grasshopper.Instances.DocumentEditor))
                    return;

                string savePath;
                string saveName;
                // Cancelling the dialog ends the command with nothing created.
                if (!PasswordDialogs.ShowEditDialog(out savePath, out saveName))
                    return;

                UnlockableComponent result = ClusterFactory.CreateCluster(document, savePath, saveName);
                if (result == null)
                {
                    MessageBox.Show("패킹에 실패했습니다.",
                        "Wild Boar", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                    return;
                }

                // The state machine runs on the new component before its Data is inspected below.
                result.RunUnlockStateMachine();

                PackUnlocker.PackInfo info;
                // plain is true when the pack info can't be read or says it isn't encrypted, so
                // the encrypted message appears only for readable, encrypted data.
                bool plain = !PackUnlocker.TryReadPackInfo(result.Data, out info) || !info.IsEncrypted;
                MessageBox.Show(
                    plain ? "패킹이 완료되었습니다." : "암호화된 패킹이 완료되었습니다.",
                    "Wild Boar",
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Asterisk);

                canvas.Refresh();
            }
            catch (Exception ex)
            {
                MessageBox.Show(
                    CombineText(MenuName.Replace("&", "") + ": ", DescribeException(ex)),
                    "Wild Boar",
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Hand);
            }
        }
    }
}
