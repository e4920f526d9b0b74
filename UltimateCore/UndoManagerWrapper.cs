/*
 * Subclasses UndoManager without adding or overriding any member.
 */
using UnityEngine;

namespace UltimateCore
{
    public class UndoManagerWrapper : UndoManager
    {
    }
}
