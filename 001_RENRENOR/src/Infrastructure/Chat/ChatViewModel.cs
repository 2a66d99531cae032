namespace RENRENOR.Infrastructure.Chat;

public sealed class ChatViewModel
{
}

