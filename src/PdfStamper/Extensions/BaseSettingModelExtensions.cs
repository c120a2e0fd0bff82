/*
 * Checks a stamp setting model's offsets and page number and gathers every failed rule into one
 * newline-separated message, so the caller sees all problems at once rather than only the first.
 */
using System.Text;
using PdfStamper.Models;

namespace PdfStamper.Extensions
{
    public static class BaseSettingModelExtensions
    {
        public static bool IsValid(this BaseSettingModel model, out string errors)
        {
            // errors stays null on success; a null model throws when its first property is read.
            errors = null;
            var stringBuilder = new StringBuilder();
            
            if(model.OffsetPreviousX < 0)
                stringBuilder.AppendLine("Offset from previous by X coordinate must be grater or equal to zero");

            if (model.OffsetPreviousY < 0)
                stringBuilder.AppendLine("Offset from previous by Y coordinate must be grater or equal to zero");

            if (model.OffsetX < 0)
                stringBuilder.AppendLine("Offset by X coordinate must be be grater or equal to zero");

            if (model.OffsetY < 0)
                stringBuilder.AppendLine("Offset by Y coordinate must be be grater or equal to zero");

            // Offsets accept zero, but the page number must be at least 1.
            if (model.PageNumber <= 0)
                stringBuilder.AppendLine("Page number must be grater than zero");

            // An empty builder means no rule failed.
            if (stringBuilder.Length <= 0)
                return true;

            errors = stringBuilder.ToString();
            return false;
        }
    }
}
