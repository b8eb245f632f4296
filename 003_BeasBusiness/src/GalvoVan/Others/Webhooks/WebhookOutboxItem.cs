/*
 * Carries one webhook event's type, entity key and payload into WebhookOutboxWriter.EnqueueAsync.
 */
using System.Text.Json;
using BeasBusiness.Data;
using BeasBusiness.Models.Webhook;
using Microsoft.Extensions.Options;

namespace BeasBusiness.Others.Webhooks;

/// <summary>
/// From the interceptor, EventType is like "item.created"; composite keys arrive as JSON.
/// </summary>
public readonly record struct WebhookOutboxItem(string EventType, string EntityKey, object Data);
