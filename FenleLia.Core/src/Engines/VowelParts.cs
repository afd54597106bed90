/*
 * Enums naming vowel base letters, vowel modifiers and tone marks.
 */
namespace FenleLia.Core.Engines;

public enum VowelBase { None, A, E, I, O, U, Y }
public enum VowelMod { None, Circumflex, Breve, Horn }
public enum ToneMark { None, Acute, Grave, Hook, Tilde, DotBelow }
