/*
 * The support chat panel: messages exchanged over a WebSocket with the support server, and the
 * module list the server may push, raised as ModulesReceived so the main view model can switch
 * modules on or off. The server's address comes from the environment variable RENRENOR_CHAT_URL
 * (ws:// or wss://); with none set the chat stays offline and says so. Frames are JSON:
 * {"type":"message","from","text"} both ways (the licensee name is the author of the user's
 * messages) and {"type":"modules","modules":{"chat":true,...}} from the server. A message from
 * support also raises a chat toast. Everything bound is changed on the UI thread.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Net.WebSockets;
using System.Text;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using Microsoft.UI.Dispatching;
using RENRENOR.Infrastructure.Notifications;

namespace RENRENOR.Infrastructure.Chat;

/// <summary>
/// Connection starts lazily. EnsureStartedAsync lets only one StartAsync run at a time. StartAsync
/// opens a ClientWebSocket, stores it in _socket, sets IsConnected and starts ReceiveLoopAsync on
/// the thread pool. The loop joins fragments into one UTF-8 string per frame and passes each string
/// to HandleFrame through OnUi, so Messages and the bound properties change on the dispatcher
/// thread. SendAsync writes through the same _socket. When the loop ends it disposes the socket and
/// clears _socket and IsConnected on the UI thread, so the next EnsureStartedAsync connects again.
/// </summary>
public sealed class ChatModulesEventArgs(Dictionary<string, bool> modules) : EventArgs
{
    /// <summary>
    /// HandleFrame builds this with case-insensitive keys and keeps only the entries whose JSON
    /// value is true or false.
    /// </summary>
    public Dictionary<string, bool> Modules { get; } = modules;
}

public sealed class ChatMessage
{
    public string Author { get; init; } = "";
    public string Text { get; init; } = "";
    /// <summary>
    /// Set to local time when the object is created, so a received message carries the time it was
    /// handled, not a time from the frame.
    /// </summary>
    public DateTime At { get; init; } = DateTime.Now;
    /// <summary>True for the user's own messages (bubble colour and alignment converters).</summary>
    public bool IsMine { get; init; }
}

public sealed class ChatViewModel : INotifyPropertyChanged
{
    public const string UrlVariable = "RENRENOR_CHAT_URL";

    /// <summary>
    /// When this is null, OnUi runs actions on the calling thread, including the receive loop's
    /// thread-pool thread.
    /// </summary>
    private readonly DispatcherQueue? _dispatcher;
    /// <summary>
    /// Called at each send, so the author follows the current licensee name.
    /// </summary>
    private readonly Func<string> _licensedTo;
    private readonly RelayCommand _send;
    /// <summary>
    /// Set only after a successful connect and cleared on the UI thread when the receive loop ends.
    /// </summary>
    private ClientWebSocket? _socket;
    /// <summary>
    /// Keeps the last connect attempt, so calls made while it is still running share the same task
    /// instead of opening a second socket.
    /// </summary>
    private Task? _start;
    private string _draftText = "";
    private bool _isConnected;
    private string _statusText = "Chat neconectat.";

    public ChatViewModel(DispatcherQueue? dispatcher, Func<string> licensedTo)
    {
        _dispatcher = dispatcher;
        _licensedTo = licensedTo;
        // The send task is discarded, so failures show only through StatusText. The DraftText and
        // IsConnected setters re-raise CanExecuteChanged to keep the button state current.
        _send = new RelayCommand(() => _ = SendAsync(), () => IsConnected && !string.IsNullOrWhiteSpace(DraftText));
    }

    public event PropertyChangedEventHandler? PropertyChanged;
    public event EventHandler<ChatModulesEventArgs>? ModulesReceived;

    public ObservableCollection<ChatMessage> Messages { get; } = new();
    public ICommand SendCommand => _send;

    public string DraftText
    {
        get => _draftText;
        // Null is stored as an empty string, so the Trim in SendAsync always has a string to work
        // on.
        set { _draftText = value ?? ""; OnPropertyChanged(nameof(DraftText)); _send.RaiseCanExecuteChanged(); }
    }

    public bool IsConnected
    {
        get => _isConnected;
        private set { _isConnected = value; OnPropertyChanged(nameof(IsConnected)); _send.RaiseCanExecuteChanged(); }
    }

    public string StatusText
    {
        get => _statusText;
        private set { _statusText = value; OnPropertyChanged(nameof(StatusText)); }
    }

    /// <summary>Connects once; after a failure or a closed connection the next call tries again.</summary>
    public Task EnsureStartedAsync() =>
        IsConnected ? Task.CompletedTask : _start is { IsCompleted: false } running ? running : _start = StartAsync();

    private async Task StartAsync()
    {
        // Read on every attempt, so a variable set after a failed start is picked up by the next
        // retry.
        var url = Environment.GetEnvironmentVariable(UrlVariable);
        if (string.IsNullOrWhiteSpace(url))
        {
            StatusText = "Chat indisponibil: serverul de suport nu este configurat.";
            return;
        }
        var socket = new ClientWebSocket();
        try
        {
            StatusText = "Se conectează la suport…";
            await socket.ConnectAsync(new Uri(url.Trim()), CancellationToken.None).ConfigureAwait(true);
        }
        catch (Exception ex)
        {
            // A socket that fails to connect is disposed and never stored, so IsConnected stays
            // false and the next EnsureStartedAsync tries again.
            socket.Dispose();
            StatusText = "Conectarea la suport a eșuat: " + ex.Message;
            return;
        }
        _socket = socket;
        IsConnected = true;
        StatusText = "Conectat la suport.";
        // The loop gets this socket as an argument and never reads _socket, so clearing the field
        // does not affect a loop that is running.
        _ = Task.Run(() => ReceiveLoopAsync(socket));
    }

    private async Task SendAsync()
    {
        var text = DraftText.Trim();
        // The pattern captures the socket in a local, so clearing _socket during the await cannot
        // change which socket this send uses.
        if (_socket is not { State: WebSocketState.Open } socket || text.Length == 0) return;
        var author = _licensedTo() ?? "";
        var frame = JsonSerializer.SerializeToUtf8Bytes(new { type = "message", from = author, text });
        try
        {
            await socket.SendAsync(frame, WebSocketMessageType.Text, true, CancellationToken.None).ConfigureAwait(true);
            // The message is shown and the draft cleared only after the send succeeds, so a failed
            // send keeps the text for another try.
            Messages.Add(new ChatMessage { Author = author, Text = text, IsMine = true });
            DraftText = "";
        }
        catch (Exception ex)
        {
            StatusText = "Mesajul nu a fost trimis: " + ex.Message;
        }
    }

    private async Task ReceiveLoopAsync(ClientWebSocket socket)
    {
        // A frame larger than 8192 bytes arrives over several receives; message gathers them until
        // EndOfMessage.
        var buffer = new byte[8192];
        var message = new List<byte>();
        try
        {
            while (socket.State == WebSocketState.Open)
            {
                var result = await socket.ReceiveAsync(buffer, CancellationToken.None).ConfigureAwait(false);
                if (result.MessageType == WebSocketMessageType.Close) break;
                message.AddRange(new ArraySegment<byte>(buffer, 0, result.Count));
                if (!result.EndOfMessage) continue;
                var json = Encoding.UTF8.GetString(message.ToArray());
                // The json string is already a separate copy, so clearing the buffer here does not
                // affect the queued HandleFrame.
                message.Clear();
                OnUi(() => HandleFrame(json));
            }
        }
        catch (Exception ex)
        {
            OnUi(() => StatusText = "Conexiunea cu suportul s-a întrerupt: " + ex.Message);
        }
        socket.Dispose();
        OnUi(() =>
        {
            _socket = null;
            IsConnected = false;
            // Only the connected status is replaced, so an error text set in the catch stays
            // visible.
            if (StatusText == "Conectat la suport.") StatusText = "Conexiunea cu suportul s-a închis.";
        });
    }

    private void HandleFrame(string json)
    {
        try
        {
            using var doc = JsonDocument.Parse(json);
            var root = doc.RootElement;
            // A frame whose type is neither "modules" nor "message" matches neither branch and is
            // dropped.
            var type = root.TryGetProperty("type", out var t) ? t.GetString() : null;
            if (type == "modules" && root.TryGetProperty("modules", out var m) && m.ValueKind == JsonValueKind.Object)
            {
                // For example, {"Chat":true,"chat":false,"x":1} gives a single entry with the
                // value false: the repeated name overwrites the first one and the number is
                // skipped.
                var modules = new Dictionary<string, bool>(StringComparer.OrdinalIgnoreCase);
                foreach (var p in m.EnumerateObject())
                    if (p.Value.ValueKind is JsonValueKind.True or JsonValueKind.False) modules[p.Name] = p.Value.GetBoolean();
                ModulesReceived?.Invoke(this, new ChatModulesEventArgs(modules));
            }
            else if (type == "message" && root.TryGetProperty("text", out var text))
            {
                var author = root.TryGetProperty("from", out var f) ? f.GetString() ?? "Suport" : "Suport";
                Messages.Add(new ChatMessage { Author = author, Text = text.GetString() ?? "" });
                AppToastService.ShowChat(author, text.GetString() ?? "", "global");
            }
        }
        catch (JsonException)
        {
            // A frame that is not JSON is ignored.
        }
    }

    private void OnUi(Action action)
    {
        // Runs the action inline when there is no dispatcher or when this is already the
        // dispatcher thread; otherwise queues it.
        if (_dispatcher is null || _dispatcher.HasThreadAccess) action();
        else _dispatcher.TryEnqueue(() => action());
    }

    private void OnPropertyChanged(string name) => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
}
