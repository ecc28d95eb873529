/*
 * An exception that carries only its message, with no added state.
 */
using System;

namespace Platform.Receipts.Primitives.Documents.Modifiers;

public sealed class TotalsMismatchException(string message) : Exception(message);
