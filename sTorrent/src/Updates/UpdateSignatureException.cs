/*
 * Exception carrying the reason an update manifest failed signature verification.
 */
namespace sTorrent.Updates;

internal sealed class UpdateSignatureException(string reason) : Exception(reason);
