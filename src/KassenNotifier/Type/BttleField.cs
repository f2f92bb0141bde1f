/*
 * Immutable record of a field name with its attacking and defending nations.
 */
using Evreren.Library.Type;

namespace Evreren.KassenNotifier.Type;

public record BttleField(string FieldName, Nation Attacker, Nation Defenseer);
