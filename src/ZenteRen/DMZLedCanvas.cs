/*
 * Declares an assembly-internal delegate for handlers that receive LayerViewJumpEventArgs.
 */
namespace ZenteRen
{
    delegate void LayerViewJumpEvent(object sender, LayerViewJumpEventArgs e);
}
