/*
 * Provides one UndoRedoContext through a static property: the first read of Instance creates it,
 * and every later read returns that same object.
 */
using SimpleMvvmToolkit;
using xCapture.Core.Models;
using System.ComponentModel.Design;

using UndoRedoFramework.Core;

namespace xCapture.Core.Services
{
    public class UndoRedoContextService
    {
        protected static UndoRedoContext m_refUndoRedoContext;

        // Support for Undo/Redo Operations
        public static UndoRedoContext Instance
        {
            get
            {
                if (m_refUndoRedoContext == null)
                    m_refUndoRedoContext = new UndoRedoContext();

                return m_refUndoRedoContext;
            }
        }
    }
}
