/*
 * Pairs a Validity with an optional explanation, and converts implicitly to bool so a result can
 * be tested directly.
 */
namespace Telmetra.Thronedream.Model.Cards
{
    public readonly struct ValidityExplanation
    {
        public readonly Validity Validity;
        public readonly string Explanation;

        public ValidityExplanation(Validity validity, string explanation)
        {
            Validity = validity;
            Explanation = explanation;
        }

        /// <summary>
        /// True only for Validity.Valid; every other Validity converts to false.
        /// </summary>
        public static implicit operator bool(ValidityExplanation validityExplanation) => validityExplanation.Validity == Validity.Valid;

        public static readonly ValidityExplanation Valid = new ValidityExplanation(Validity.Valid, null);
        public static readonly ValidityExplanation InvalidObvious = new ValidityExplanation(Validity.InvalidObvious, null);
    }
}
