// What the list pages repeat: the API call, the grid with its toolbar, the dropdown and the page's record modal.

// Calls the API with JSON and answers its data, or null when it fails. A 400's messages go into errors
// by field when errors is given; any other failure is shown to the user.
async function callApi(url, method = 'GET', body, errors) {
    const response = await fetch(url, {
        method,
        headers: body ? { 'Content-Type': 'application/json' } : {},
        body: body && JSON.stringify(body)
    });
    const data = (response.headers.get('Content-Type') || '').includes('json') ? await response.json() : {};
    if (response.ok) return data;
    if (errors && data.errors) {
        for (const [field, messages] of Object.entries(data.errors))
            errors[field.charAt(0).toLowerCase() + field.slice(1)] = messages.join(' ');
    } else {
        alert(data.errors ? Object.values(data.errors).flat().join('\n') : data.message || `The request failed (${response.status}).`);
    }
    return null;
}

// Wraps a toolbar button's action, which takes the selected row's data; with no row selected it says so.
function selected(action) {
    return row => row ? action(row) : alert('Please select a row first.');
}

// A Tabulator grid on el, with a toolbar above it whose buttons get the selected row's data.
function createGrid(el, columns, buttons, options) {
    const toolbar = document.createElement('div');
    toolbar.className = 'd-flex gap-2 mb-2';
    const grid = new Tabulator(el, { layout: 'fitColumns', selectableRows: 1, placeholder: 'No records', columns, ...options });
    for (const [text, action] of Object.entries(buttons)) {
        const button = document.createElement('button');
        button.type = 'button';
        button.className = 'btn btn-outline-primary btn-sm';
        button.textContent = text;
        button.onclick = () => action(grid.getSelectedData()[0]);
        toolbar.append(button);
    }
    el.before(toolbar);
    return grid;
}

// A <select> in el with the items ({ id, name }), bound to state[field].
function createSelect(el, items, state, field) {
    const select = document.createElement('select');
    select.className = 'form-select';
    select.add(new Option('', ''));
    for (const item of items) select.add(new Option(item.name, item.id));
    select.onchange = () => state[field] = select.value ? Number(select.value) : null;
    Vue.watchEffect(() => select.value = state[field] ?? '');
    el.replaceChildren(select);
}

// A list page: its grid with Add, Edit, Delete and the page's own buttons, and the record's modal.
// blank holds the record's fields, empty; lookups gives each dropdown field its list's URL and the ref of its div,
// and a column of that field shows the item's name.
function useListPage({ url, title, blank, columns, gridRef, modalRef, lookups = {}, buttons = {}, extra = {} }) {
    const state = Vue.reactive({ ...blank, ...extra, mainTitle: '', errors: {}, deleteMode: false, isSubmitting: false });
    const lists = {};
    let grid, modal;
    const open = (mode, record = blank) => {
        for (const field in blank) state[field] = record[field] ?? blank[field];
        Object.assign(state, { mainTitle: `${mode} ${title}`, errors: {}, deleteMode: mode === 'Delete' });
        modal.show();
    };
    const handler = {
        async handleSubmit() {
            state.isSubmitting = true;
            state.errors = {};
            const record = Object.fromEntries(Object.keys(blank).map(field => [field, state[field]]));
            const done = state.deleteMode
                ? await callApi(`${url}/${state.id}`, 'DELETE')
                : await callApi(state.id ? `${url}/${state.id}` : url, state.id ? 'PUT' : 'POST', record, state.errors);
            state.isSubmitting = false;
            if (done) {
                modal.hide();
                grid.setData();
            }
        }
    };
    Vue.onMounted(async () => {
        modal = new bootstrap.Modal(modalRef.value);
        for (const [field, [lookupUrl, divRef]] of Object.entries(lookups)) {
            lists[field] = await callApi(lookupUrl) || [];
            createSelect(divRef.value, lists[field], state, field);
        }
        const named = column => column.field in lists
            ? { ...column, formatter: cell => document.createTextNode(lists[column.field].find(item => item.id === cell.getValue())?.name ?? '') }
            : column;
        grid = createGrid(gridRef.value, columns.map(named), {
            Add: () => open('Add'),
            Edit: selected(record => open('Edit', record)),
            Delete: selected(record => open('Delete', record)),
            ...buttons
        }, { ajaxURL: url });
    });
    return { state, handler };
}
