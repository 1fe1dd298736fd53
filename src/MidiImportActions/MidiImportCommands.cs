/*
 * Starts a MIDI import from the main window, either through a file chooser or from a given path.
 * Both paths build a CMIDI_ImportDialog, give it the main window, and create its assignment and
 * channel lists. They also load the saved import settings before any file is opened. The current
 * chart is replaced only when the dialog returns true. In that case the save flag is cleared, a
 * new chart is created, and the import results are then written into it.
 */
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Win32;
using Ookii.Dialogs.Wpf;

namespace MidiImportActions
{
    internal class MidiImportCommands
    {
        private DTXEditor.MainWindow mainWindow;
        public MidiImportCommands(DTXEditor.MainWindow mainWindow)
        {
            this.mainWindow = mainWindow;
        }

        public void ImportMidiFile()
        {
            DTXEditor.Source.MIDI_Import.CMIDI_ImportDialog MIDI_Import = new DTXEditor.Source.MIDI_Import.CMIDI_ImportDialog();
            MIDI_Import.mainForm = this.mainWindow;
            MIDI_Import.t创建分配列表();
            MIDI_Import.tMIDI_CreateChannelList();
            MIDI_Import.t从文件导入MIDI导入设置();
            // A false result from the chooser ends the import without showing the dialog.
            if (MIDI_Import.t选择MIDI文件())
            {
                if (MIDI_Import.ShowDialog().GetValueOrDefault())
                {
                    this.mainWindow.主管理器.需要保存 = false;
                    // The new chart must exist before t反映导入结果 writes the imported notes into it.
                    this.mainWindow.主管理器.新建曲谱();
                    MIDI_Import.t反映导入结果();
                }
            }
        }

        public void ImportMidiFileFromPath(string filePath)
        {
            DTXEditor.Source.MIDI_Import.CMIDI_ImportDialog MIDI_Import = new DTXEditor.Source.MIDI_Import.CMIDI_ImportDialog();
            MIDI_Import.mainForm = this.mainWindow;
            MIDI_Import.t创建分配列表();
            MIDI_Import.tMIDI_CreateChannelList();
            MIDI_Import.t从文件导入MIDI导入设置();
            // The path is opened directly with no chooser, and because the result is not checked
            // the dialog is shown next in every case.
            MIDI_Import.t打开MIDI文件(filePath);
            if (MIDI_Import.ShowDialog().GetValueOrDefault())
            {
                this.mainWindow.主管理器.需要保存 = false;
                this.mainWindow.主管理器.新建曲谱();
                MIDI_Import.t反映导入结果();
            }
        }
    }
}
