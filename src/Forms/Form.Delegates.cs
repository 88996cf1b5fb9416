/*
 * Declares a callback taking one string, used to pass log text to the UI thread.
 */
namespace FenvoDor.Forms
{
    delegate void SetTextCallback(string text);
}
