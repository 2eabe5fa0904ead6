// Stand-in for the maker's VallaLio.Seed.Helper.
namespace VallaLio.Seed.Helper
{
    using System;

    public static class ExceptionExtensions
    {
        /// <summary>The exception's whole text, its inner exceptions included.</summary>
        public static string AsText(this Exception exception) => exception.ToString();
    }
}
