using System.Collections;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using CommunityToolkit.Mvvm.ComponentModel;

namespace ElviLor.Enc.Presentation;
/// <summary>
/// 검증 가능한 ViewModel 상태 객체의 공용 기반입니다.
/// </summary>
public abstract class ValidatableObject : ObservableObject, INotifyDataErrorInfo
{
  // 규칙이 정의된 속성 이름 캐시
  private HashSet<string>? _ruledProperties;
  
  // Property의 검증 자동화 플래그
  protected bool AutoValidate { get; set; } = true;
  
  /// <summary>대표 기본 생성자 - validation 실패 메세지 등의 상태 객체 검증을 위한 유효성 검증 객체에 할당합니다.</summary>
  protected ValidatableObject()
  {
    // The engine only stores this reference here. Rules and the provider are looked up on first
    // use, so derived constructors can still add rules.
    Validation = new ValidationEngine(this);
    Validation.ErrorsChanged += (_, e) =>
    {
      this.ErrorsChanged?.Invoke(this, e);
      // Raising this goes through the overridden OnPropertyChanged, where HasErrors is excluded
      // from validation.
      base.OnPropertyChanged(nameof(HasErrors));
    };
  }

  /// <summary>검증 결과를 View 등에 알리기 위한 이벤트</summary>
  public event EventHandler<DataErrorsChangedEventArgs>? ErrorsChanged;
  
  #region Property...
  /// <summary>Validation 검사용 객체</summary>
  public ValidationEngine Validation { get; }
  /// <summary>검증결과가 Error인지 확인하는 property</summary>
  public bool HasErrors => Validation.HasErrors;

  #endregion
  
  #region Public Methods...
  /// <summary>속성(또는 전체)의 검증 오류 메세지를 반환합니다.</summary>
  public IEnumerable GetErrors(string? propertyName) => Validation.GetErrors(propertyName);

  /// <inheritdoc />
  protected override void OnPropertyChanged(PropertyChangedEventArgs e)
  {
    base.OnPropertyChanged(e);
    if (!AutoValidate || string.IsNullOrEmpty(e.PropertyName) || e.PropertyName == nameof(HasErrors))
      return;

    // The cache is built on the first property change. Rules added later are not seen until
    // InvalidateRuleCache is called.
    _ruledProperties ??= Validation.RuledProperties.ToHashSet(StringComparer.Ordinal);
    if (!_ruledProperties.Contains(e.PropertyName))
      return;

    // Only public instance properties are read. A rule on any other property is not run
    // automatically.
    var prop = GetType().GetProperty(e.PropertyName, BindingFlags.Instance | BindingFlags.Public);
    if (prop is null)
      return;

    // Not awaited. Results arrive through ErrorsChanged, possibly on a pool thread because the
    // engine uses ConfigureAwait(false); a rule that throws is traced.
    var propertyName = e.PropertyName;
    _ = Validation.ValidatePropertyAsync(propertyName, prop.GetValue(this)).ContinueWith(
      task => System.Diagnostics.Trace.TraceError($"[ValidatableObject] 자동 검증 실패({propertyName}): {task.Exception}"),
      TaskContinuationOptions.OnlyOnFaulted);
  }
  
  /// <summary>검증 규칙이 변경되었을 때 호출하여 규칙 캐시를 초기화합니다.</summary>
  protected void InvalidateRuleCache() => _ruledProperties = null;
  #endregion
}
/// <summary>
/// 소유 객체에 질의하여 속성별 검증 수행 inline 검증기
/// </summary>
public class ValidationEngine : INotifyDataErrorInfo
{
    private readonly object _owner;
    private IValidationRuleProvider? _externalProvider;
    private IReadOnlyList<IValidationRule>? _externalRules;

    private readonly List<IValidationRule> _rules = new();
    // 검사 결과 [Key: "속성명, Value: 검증결과 List<string>"의 딕셔너리
    private readonly Dictionary<string, List<string>> _errors = new();
    // 검사 버전 번호 관리
    private readonly Dictionary<string, int> _versions = new();

    /// <summary>
    /// ValidationEngine 생성자
    /// </summary>
    public ValidationEngine(object owner, IValidationRuleProvider? externalProvider = null)
    {
        ArgumentNullException.ThrowIfNull(owner);
        _owner = owner;
        _externalProvider = externalProvider;
    }
    
    /// <inheritdoc />
    public event EventHandler<DataErrorsChangedEventArgs>? ErrorsChanged;

    /// <inheritdoc />
    public bool HasErrors
    {
        // Properties whose message list would be empty are removed in UpdateErrors, so any entry
        // means at least one error.
        get { lock (_errors) return _errors.Count > 0; }
    }

    /// <summary>규칙이 존재하는 Property가 무엇인지 확인</summary>
    public IEnumerable<string> RuledProperties => AllRules().Select(r => r.PropertyName).Distinct();


    // Methods...
    /// <summary> 규칙 인스턴스를 직접 등록 </summary>
    public ValidationEngine AddRule(IValidationRule rule)
    {
        ArgumentNullException.ThrowIfNull(rule);
        _rules.Add(rule);
        return this;
    }
    /// <summary>속성 이름과 람다식을 활용해 규칙을 정의합니다.</summary>
    public ValidationEngine AddRule(string propertyName, Func<object?, string?> rule)
        => AddRule(new DelegateValidationRule(propertyName, rule));
    /// <summary>속성 이름과 비동기 람다식을 활용해 규칙을 정의합니다.</summary>
    public ValidationEngine AddRule(string propertyName, Func<object?, CancellationToken, System.Threading.Tasks.Task<string?>> rule)
        => AddRule(new DelegateValidationRule(propertyName, rule));

    /// <summary>
    /// 속성값에 대한 단일 검증수행
    /// </summary>
    public async Task<bool> ValidatePropertyAsync(string propertyName, object? value, CancellationToken token = default)
    {
        if (string.IsNullOrEmpty(propertyName)) throw new ArgumentException("값이 비어 있습니다.", nameof(propertyName));

        int version;
        lock (_versions)
        {
            // Each call for a property gets the next number: the first check of a property gets 1,
            // the next 2.
            version = (_versions.TryGetValue(propertyName, out var current) ? current : 0) + 1;
            _versions[propertyName] = version;
        }

        var messages = new List<string>();
        // Rules run one after another, own rules first, then external ones. Messages keep that
        // order.
        foreach (var rule in AllRules())
        {
            if (rule.PropertyName != propertyName) continue;
            var msg = await rule.ValidateAsync(_owner, value, token).ConfigureAwait(false);
            if (!string.IsNullOrEmpty(msg)) messages.Add(msg!);
        }

        lock (_versions)
        {
            // A newer check started meanwhile. If run 1 is slow and run 2 starts, run 1 sees
            // version 2, keeps the stored errors and still returns its own result.
            if (_versions[propertyName] != version) return messages.Count == 0;
        }

        UpdateErrors(propertyName, messages);
        return messages.Count == 0;
    }
    
    /// <summary>
    /// 모든 속성에 대한 검증을 수행
    /// (보통 저장 하기 전 또는 설정 확인 버튼 클릭시 수행)
    /// </summary>
    public async Task<bool> ValidateAllAsync(CancellationToken token = default)
    {
        bool ok = true;
        var ownerType = _owner.GetType();
        // Keeps going after a failure, so every property's errors get shown.
        foreach (var propertyName in RuledProperties.ToList())
        {
            // A property that is missing or not public is validated with a null value.
            var value = ownerType.GetProperty(propertyName, BindingFlags.Instance | BindingFlags.Public)?.GetValue(_owner);
            ok &= await ValidatePropertyAsync(propertyName, value, token).ConfigureAwait(false);
        }
        return ok;
    }

    /// <summary>속성에 대해 수동으로 오류를 설정</summary>
    public void SetError(string propertyName, string message)
    {
        if (string.IsNullOrEmpty(propertyName)) throw new ArgumentException("값이 비어 있습니다.", nameof(propertyName));
        if (string.IsNullOrEmpty(message)) throw new ArgumentException("값이 비어 있습니다.", nameof(message));
        // Replaces all messages for the property. The next validation of it overwrites this.
        UpdateErrors(propertyName, new List<string> { message });
    }

    /// <summary>속성 또는 모든 속성의 오류 메세지를 초기화</summary>
    public void ClearErrors(string? propertyName = null)
    {
        if (propertyName is null)
        {
            List<string> changed;
            lock (_errors)
            {
                // Keys are copied under the lock and events raised after it, so handlers never run
                // while _errors is locked.
                changed = _errors.Keys.ToList();
                _errors.Clear();
            }
            foreach (var p in changed) ErrorsChanged?.Invoke(_owner, new DataErrorsChangedEventArgs(p));
            return;
        }

        UpdateErrors(propertyName, new List<string>());
    }

    /// <inheritdoc />
    public IEnumerable GetErrors(string? propertyName)
    {
        lock (_errors)
        {
            if (string.IsNullOrEmpty(propertyName))
                return _errors.Values.SelectMany(v => v).ToList();
            // Null or empty names return every message. Both paths return copies, so later updates
            // do not change what the caller holds.
            return _errors.TryGetValue(propertyName, out var v) ? v.ToList() : Array.Empty<string>();
        }
    }

    /// <summary>자체 규칙 + IValidationRuleProvider에서 동적으로 제공된 규칙을 하나로 합침 (프로바이더 null이면 자체 규칙만 사용)</summary>
    private IEnumerable<IValidationRule> AllRules()
    {
        // Resolved once per engine. If no provider is found, an empty list is cached and later
        // registrations are never picked up.
        _externalRules ??= (_externalProvider ??= ContainerProvider.Resolve<IValidationRuleProvider>())?.GetRules(_owner).ToList()
                           ?? (IReadOnlyList<IValidationRule>)Array.Empty<IValidationRule>();
        return _rules.Concat(_externalRules);
    }

    /// <summary>오류가 변경될 때만 이벤트 발생, 새로 갱신된 메세지와 검증 결과 메세지와 비교해 변경된 경우만 이벤트 발생</summary>
    private void UpdateErrors(string propertyName, List<string> messages)
    {
        bool changed;
        lock (_errors)
        {
            var existed = _errors.TryGetValue(propertyName, out var prev);
            if (messages.Count == 0)
            {
                // An empty list removes the key rather than storing it.
                changed = _errors.Remove(propertyName);
            }
            else
            {
                // The comparison depends on order, so the same messages in a new order still raise
                // the event.
                changed = !existed || !prev!.SequenceEqual(messages);
                _errors[propertyName] = messages;
            }
        }
        // The sender is the owner, not the engine, and the event is raised outside the lock.
        if (changed) ErrorsChanged?.Invoke(_owner, new DataErrorsChangedEventArgs(propertyName));
    }
}
