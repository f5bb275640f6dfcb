/*
 * Builds numeric comparison predicates around a fixed target. Create returns a NumericCondition
 * holding five closures, one per OpType, and GetCondition hands one out by operator. Each closure
 * passes the incoming value and the captured target to TryCompare.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

namespace ElviLor.Enc.Presentation
{
	/// <summary>
	/// <see cref="NumericCondition"/> 팩토리 — 비교 대상 값을 캡처한 조건 술어를 생성합니다.
	/// 전역 static Dictionary 대신 인스턴스별 필드에 술어를 보관합니다.
	/// </summary>
	internal static class NumericConditionOp
	{
		internal static INumericCondition Create(object target) => new NumericCondition(target);

		private static bool TryCompare(object value, object target, out int result)
		{
			result = 0;
			// A null on either side makes every predicate, including Eq, return false.
			if (value == null || target == null) return false;

			// InvariantCulture 기준으로 double 변환 후 비교
			try
			{
				double v = Convert.ToDouble(value, CultureInfo.InvariantCulture);
				double t = Convert.ToDouble(target, CultureInfo.InvariantCulture);
				// Both sides are converted again on each call, so a string target "3.5" compared
				// with the value 2 gives -1, making Less true and Eq false.
				result = v.CompareTo(t);
				return true;
			}
			catch (Exception ex) when (ex is InvalidCastException or FormatException or OverflowException)
			{
				return false; // 변환 불가 → 조건 실패
			}
		}

		internal static Func<object, bool> Less(object target)
			=> value => TryCompare(value, target, out var r) && r < 0;

		internal static Func<object, bool> LessEq(object target)
			=> value => TryCompare(value, target, out var r) && r <= 0;

		internal static Func<object, bool> Greater(object target)
			=> value => TryCompare(value, target, out var r) && r > 0;

		internal static Func<object, bool> GreaterEq(object target)
			=> value => TryCompare(value, target, out var r) && r >= 0;

		internal static Func<object, bool> Eq(object target)
			=> value => TryCompare(value, target, out var r) && r == 0;

		internal sealed class NumericCondition : INumericCondition
		{
			/// <summary>
			/// Filled once in the constructor and not changed afterwards.
			/// </summary>
			private Dictionary<OpType, Func<object, bool>> _operationDict;

			internal NumericCondition(object target)
			{
				_operationDict = new Dictionary<OpType, Func<object, bool>>
				{
					{ OpType.Less, NumericConditionOp.Less(target) },
					{ OpType.LessEq, NumericConditionOp.LessEq(target) },
					{ OpType.Greater, NumericConditionOp.Greater(target) },
					{ OpType.GreaterEq, NumericConditionOp.GreaterEq(target) },
					{ OpType.Eq, NumericConditionOp.Eq(target) },
				};
			}

			public Func<object, bool> GetCondition(OpType op)
			{
				// An OpType with no entry falls back to the Eq predicate instead of throwing.
				return _operationDict.TryGetValue(op, out var func) ? func : _operationDict[OpType.Eq];
			}
		}
	}
}
