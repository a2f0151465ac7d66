/*
 * Turns the reply node from a send call into a SendEmailResult: it reads the status code, the
 * per-address failures and the status text, disposes the node, then maps the status text to a
 * SendStatus.
 */
using System;
using System.Linq;
using Ellavan.AuditCore;
using Ellavan.Vma.Common.Email.Sender;

namespace Ellavan.Vma.Common
{
    internal static class EmailSenderHelper
    {
        internal static SendEmailResult ProcessSendResult(IACNode i)
        {
            // A null reply yields IsNull with error code 0 and an empty recipient list, so
            // RecepientsStatus is non-null on every path.
            if (i == null)
            {
                return new SendEmailResult { Status = SendStatus.IsNull, ErrorCode = 0, RecepientsStatus = new SendStatusItem[] { } };
            }

            var errorCode = i.GetAttributeInt32("status_code", 0);
            // Each attribute of the "invalid_addresses" child becomes one item, with the key as
            // the address and an empty value turned into a null Error; a missing child gives an
            // empty array.
            var recepients = i.CheckChildByName("invalid_addresses")?.AttributesDict.
                Select(j => new SendStatusItem { Address = j.Key, Error = (j.Value.GetString() == string.Empty) ? null : j.Value.GetString() }) ?? new SendStatusItem[] { };
            var statusString = i.GetAttributeString("status", string.Empty);
            ((IDisposable)i).Dispose();
            // Matching is exact and case-sensitive, so "Success" or an empty status falls through
            // to Unknown.
            switch (statusString)
            {
                case "error":
                    return new SendEmailResult { Status = SendStatus.Error, ErrorCode = errorCode, RecepientsStatus = recepients };

                case "success":
                    return new SendEmailResult { Status = SendStatus.Accepted, ErrorCode = errorCode, RecepientsStatus = recepients };

                case "busy":
                    return new SendEmailResult { Status = SendStatus.Busy, ErrorCode = errorCode, RecepientsStatus = recepients };

                default:
                    return new SendEmailResult { Status = SendStatus.Unknown, ErrorCode = errorCode, RecepientsStatus = recepients };
            }
        }
    }
}
