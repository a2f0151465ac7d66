/*
 * Turns raw event log items into typed account events for lockouts, failed logons, Kerberos
 * authentication failures and NTLM credential validation. The generic CreateEvent picks a parser
 * by casting the factory to the matching explicit IAccountEventCreator implementation. Each
 * implementation first checks that the positional AdditionalProperties array is long enough, then
 * accepts one event ID and reads its fields by index. Computers are resolved through the supplied
 * IComputerProvider, either by name or by an IP address with an optional name fallback. Error
 * codes and logon types are parsed from text into enums, and malformed input detected here raises
 * UnexpectedBehaviorException.
 */
using System;
using System.Net;
using Ellavan.ALE.DomainModel;
using Ellavan.ALE.DomainModel.ActiveDirectory;
using Ellavan.ALE.DomainModel.Examining.Events;
using Ellavan.ALE.DomainModel.Network;
using Ellavan.ALE.Infrastructure.API;
using Ellavan.ALE.Infrastructure.API.Extensions;
using Ellavan.ALE.Infrastructure.API.Logging;
using Ellavan.ALE.Services.API;

internal sealed partial class AccountEventFactory : IEventFactory, AccountEventFactory.IAccountEventCreator<LockoutEvent>,
	AccountEventFactory.IAccountEventCreator<FailedLogonEvent>, AccountEventFactory.IAccountEventCreator<KerberosAuthenticationFailedEvent>, AccountEventFactory.IAccountEventCreator<NTLMValidationCredentialsEvent>
{
	public T CreateEvent<T>(IComputerProvider computerProvider, EventLogItem eventItem, Computer computer) where T : AccountEvent
	{
		Logger.Debug($"Обработка события с ID = {eventItem.Id}, созданием {eventItem.TimeCreated.ToLongDateString()}");

		// The cast succeeds only for the four event types this class implements
		// IAccountEventCreator for; any other AccountEvent subtype yields null and leads to the
		// NotSupportedException below.
		var factory = this as IAccountEventCreator<T>;

		if (factory == null)
		{
			throw new NotSupportedException(typeof(T).Name ?? string.Empty);
		}

		T result = factory.CreateEvent(computerProvider, eventItem, computer);

		Logger.Debug($"Создано событие {result}");

		return result;
	}

	#region IEventConstructor implementation

	LockoutEvent IAccountEventCreator<LockoutEvent>.CreateEvent(IComputerProvider computerProvider, EventLogItem eventItem, Computer computer)
	{
		//This event always available by default
		CheckAdditionalPropertyExist(eventItem, 2);

		switch (eventItem.Id)
		{
			//Account lockouts are reported on PDC
			case 4740:
				// Property 1 holds the computer name and property 2 the user name; the length
				// check with 2 above guarantees both indexes exist.
				var computerLockoutAccount = GetComputer(computerProvider, eventItem, 1);
				string user = GetUsername(eventItem, 2);
				return new LockoutEvent(computerLockoutAccount, user, eventItem);

			default:
				throw GetNotSupportedButCalled(eventItem);
		}
	}

	FailedLogonEvent IAccountEventCreator<FailedLogonEvent>.CreateEvent(IComputerProvider computerProvider, EventLogItem eventItem, Computer computer)
	{
		//This event always available by default
		CheckAdditionalPropertyExist(eventItem, 19);

		switch (eventItem.Id)
		{
			case 4625:
				// The IP is read from property 19, with property 13 as the name fallback when the
				// IP is the empty marker or does not parse. Every index read in this case is at
				// most 19, which the length check above covers.
				Computer computerLockendoutAccount = GetComputer(computerProvider, eventItem, computer, 19, 13);
				string details = eventItem.AdditionalProperties[18];
				var statusCode = ConvertToCommonErrorCode<CommonErrorCode>(eventItem.AdditionalProperties[7]);
				var subStatusCode = ConvertToCommonErrorCode<CommonErrorCode>(eventItem.AdditionalProperties[9]);
				LogonType type = GetLogonType(eventItem, 10);
				string username = eventItem.AdditionalProperties[6];
				var failedLogonEvent = new FailedLogonEvent(computerLockendoutAccount, eventItem, username, details, statusCode, subStatusCode, type);
				return failedLogonEvent;

			default:
				throw GetNotSupportedButCalled(eventItem);
		}
	}

	KerberosAuthenticationFailedEvent IAccountEventCreator<KerberosAuthenticationFailedEvent>.CreateEvent(IComputerProvider computerProvider, EventLogItem eventItem, Computer computer)
	{
		//This event always available by default
		CheckAdditionalPropertyExist(eventItem, 6);

		switch (eventItem.Id)
		{
			case 4771:

				// Passing -1 disables the name fallback, so a missing or unparsable IP in property
				// 6 throws instead of looking the computer up by name.
				Computer computerLockendoutAccount = GetComputer(computerProvider, eventItem, computer, 6, -1);
				KerberosErrorCode errorCode = GetKerberosErrorCode(eventItem, 4);

				return new KerberosAuthenticationFailedEvent(computerLockendoutAccount, GetUsername(eventItem, 1), eventItem, errorCode);

			default:
				throw GetNotSupportedButCalled(eventItem);
		}
	}


	NTLMValidationCredentialsEvent IAccountEventCreator<NTLMValidationCredentialsEvent>.CreateEvent(IComputerProvider computerProvider, EventLogItem eventItem, Computer computer)
	{
		//This event always available by default
		CheckAdditionalPropertyExist(eventItem, 3);

		switch (eventItem.Id)
		{
			case 4776:

				// Here the computer comes only from the name in property 2, and the error code in
				// property 3 is parsed straight into CommonErrorCode.
				Computer computerLockendoutAccount = GetComputer(computerProvider, eventItem, 2);
				var errorCode = ConvertToCommonErrorCode<CommonErrorCode>(eventItem.AdditionalProperties[3]);

				return new NTLMValidationCredentialsEvent(computerLockendoutAccount, eventItem, errorCode);

			default:
				throw GetNotSupportedButCalled(eventItem);
		}
	}

	#endregion IEventConstructor implementation


	#region Private

	private static void CheckAdditionalPropertyExist(EventLogItem eventItem, int count)
	{
		// The check requires Length to be greater than count, so count is the highest index the
		// caller will read. For example, count 19 needs at least 20 properties, and exactly 19
		// properties throws.
		if (count >= eventItem.AdditionalProperties.Length)
		{
			throw new UnexpectedBehaviorException($"Unexpected absence of parameters in event with {eventItem.Id}");
		}
	}

	/// <summary>
	/// Returned rather than thrown so each switch default can write throw with it. It is reached
	/// when the type cast matched but the event ID is not the one that type handles.
	/// </summary>
	private static Exception GetNotSupportedButCalled(EventLogItem eventItem)
	{
		return new UnexpectedBehaviorException($"Событие {eventItem.Id} не поддерживается, но обработчик вызывается для него!");
	}
	
	private static string GetUsername(EventLogItem eventItem, int propertyNumber)
	{
		string username = eventItem.AdditionalProperties[propertyNumber];

        // Null, empty and the marker value itself all normalise to
        // EventLogItem.PropertyEmptyValue.
        if (String.IsNullOrEmpty(username) || username.IsEqual(EventLogItem.PropertyEmptyValue))
        {
            return EventLogItem.PropertyEmptyValue;
        }

		// Only one leading backslash is removed, then one pair of surrounding single quotes, so
		// \'jdoe' becomes 'jdoe' and then jdoe.
		if (username.StartsWith(@"\"))
		{
			username = username.Substring(1);
		}

		if (username.StartsWith("'") && username.EndsWith("'"))
		{
			username = username.Substring(1, username.Length - 2);
		}

		return username;
	}

	private Computer GetComputer(IComputerProvider computerProvider, EventLogItem eventItem, int propertyNumber)
	{
		string name = eventItem.AdditionalProperties[propertyNumber];

		if (string.IsNullOrEmpty(name))
		{
			throw new UnexpectedBehaviorException($"Событие {eventItem.Id} содержит неожиданное значение имени компьютера");
		}

		// All leading backslashes are trimmed, so \\HOST becomes HOST before the lookup.
		name = name.TrimStart(new[] { '\\' });
		return computerProvider.GetComputerByName(name);
	}

	/// <summary>
	/// Получение компьютера из события
	/// </summary>
	/// <param name="computerProvider">Computer provider</param>
	/// <param name="eventItem">Событие</param>
	/// <param name="computer">Компьютер с которого поступило событие</param>
	/// <param name="ipPropertyNumber">Номер свойство с IP-адресом в событии</param>
	/// <param name="namePropertyNumber">Номер свойства с именем компьютера в событии</param>
	private Computer GetComputer(IComputerProvider computerProvider, EventLogItem eventItem, Computer computer, int ipPropertyNumber, int namePropertyNumber)
	{
		string ip = eventItem.AdditionalProperties[ipPropertyNumber];
        Computer result;
        IPAddress ipAddress;

        if (ip.IsEqual(EventLogItem.PropertyEmptyValue) == false && IPAddress.TryParse(ip, out ipAddress))
        {
            result = IPAddress.IsLoopback(ipAddress) || ipAddress.Equals(IPAddress.Any) ? computer : computerProvider.GetComputerByIP(ipAddress);
        }
        else if (namePropertyNumber >= 0)
        {
            result = GetComputer(computerProvider, eventItem, namePropertyNumber);
        }
        else
        {
            throw new UnexpectedBehaviorException($"Событие {eventItem.Id} содержит неожиданное значение имени компьютера");                
        }

		return result;
	}

	private KerberosErrorCode GetKerberosErrorCode(EventLogItem eventItem, int number)
	{
		string code = eventItem.AdditionalProperties[number];

		return ConvertToCommonErrorCode<KerberosErrorCode>(code);
	}


	private LogonType GetLogonType(EventLogItem eventItem, int number)
	{
		int code;

		if (int.TryParse(eventItem.AdditionalProperties[number], out code) == false)
		{
			throw new UnexpectedBehaviorException($"Значение {number} параметра не является числом");
		}

		// The cast has no range check, so any integer becomes a LogonType even when no member has
		// that value.
		return (LogonType) code;
	}

	/// <summary>
	/// Text starting with 0x (in any case) is first tried as base 16; if that fails, the value is
	/// tried as base 10. Enum.ToObject does not require a named member, so unknown codes come back
	/// as unnamed enum values rather than failing.
	/// </summary>
	private T ConvertToCommonErrorCode<T>(string code)
	{
		if (code.StartsWith("0x", StringComparison.OrdinalIgnoreCase) && TryConvert(code, 16, out var errorCode))
		{
			return (T) Enum.ToObject(typeof(T), errorCode);
		}

		if (TryConvert(code, 10, out errorCode))
		{
			return (T) Enum.ToObject(typeof(T), errorCode);
		}

		throw new UnexpectedBehaviorException("Код ошибки " + code + " имеет неожиданный формат");
	}

	#endregion Private


	/// <summary>
	/// Implemented explicitly once per event type so that the generic CreateEvent can select a
	/// parser through a type cast.
	/// </summary>
	internal interface IAccountEventCreator<T> where T : AccountEvent
	{
		T CreateEvent(IComputerProvider computerProvider, EventLogItem eventItem, Computer computer);
	}
}
