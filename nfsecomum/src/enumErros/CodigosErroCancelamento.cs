/*
 * Names the error codes E79 and E97 under cancellation.
 */
namespace nfsecomum.enumErros
{
    public enum CodigosErroCancelamento
    {
        E79,
        E97
    }
}
