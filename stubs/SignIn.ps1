# Stand-in for the sign-in service, which is not rebuilt here: a small HTTP server on localhost.
# GET /authorize?redirect_uri=... sends the browser back to redirect_uri with a new code=,
# or with error=access_denied when the request has deny=1.
# Start: pwsh stubs/SignIn.ps1 [-Port 8400]
param([int]$Port = 8400)

$http = [Net.HttpListener]::new()
$http.Prefixes.Add("http://localhost:$Port/")
$http.Start()
Write-Host "Sign-in stand-in: http://localhost:$Port/authorize"
while ($true) {
    $context = $http.GetContext()
    $query = $context.Request.QueryString
    if ($context.Request.Url.AbsolutePath -eq '/authorize' -and $query['redirect_uri']) {
        $answer = if ($query['deny']) { 'error=access_denied' } else { 'code=' + [guid]::NewGuid().ToString('N') }
        $context.Response.Redirect($query['redirect_uri'] + '?' + $answer)
    } else {
        $context.Response.StatusCode = 404
    }
    $context.Response.Close()
}
